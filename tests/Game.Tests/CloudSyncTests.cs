/*
 * Checks that ConflictResolver, seeded with the last-synced JSON, merges a local and a remote JSON
 * record key by key, with each key's suffix choosing the merge rule.
 */
using System;
using Amazon.CognitoSync.SyncManager;
using Newtonsoft.Json.Linq;
using Xunit;
using Record = Amazon.CognitoSync.SyncManager.Record;

public class CloudSyncTests
{
    /// <summary>
    /// The first record is the remote side, with sync count 2; the second is the local one, a
    /// minute older and flagged modified.
    /// </summary>
    static SyncConflict JsonConflict(string local, string remote)
    {
        var now = DateTime.UtcNow;
        return new SyncConflict(
            new Record("json", remote, 2, now, "remote", now, false),
            new Record("json", local, 1, now.AddMinutes(-1), "local", now.AddMinutes(-1), true));
    }

    [Fact]
    public void JsonConflictMergesEachKeyByItsSuffix()
    {
        var lastSync = JObject.Parse("{\"MoneyManager.coins_acc\":100}");
        var resolver = new ConflictResolver(lastSync, new JObject());
        var conflict = JsonConflict(
            "{\"MoneyManager.coins_acc\":105,\"units_lst\":\"1,2\",\"fuel_min\":3,\"rank\":4,\"localOnly\":1}",
            "{\"MoneyManager.coins_acc\":120,\"units_lst\":\"2,3\",\"fuel_min\":5,\"rank\":7}");

        var merged = JObject.Parse(resolver.ResolveConflict(conflict).Value);

        // The _acc key sums both deltas from base 100: 100 + 5 + 20 = 125. The _lst values are
        // unioned, _min keeps 3, rank takes 7 (both the remote and the larger value), and a key
        // present only locally survives.
        Assert.Equal(125, (long)merged["MoneyManager.coins_acc"]);
        Assert.Equal("1,2,3", (string)merged["units_lst"]);
        Assert.Equal(3, (int)merged["fuel_min"]);
        Assert.Equal(7, (int)merged["rank"]);
        Assert.Equal(1, (int)merged["localOnly"]);
    }
}
