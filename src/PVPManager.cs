using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client of the PvP server. The server keeps the leagues and every player's deck and bus; the
/// game asks it for the league state, for opponents, and reports the fights' results. Every
/// request names the player by the leaderboard id and the password of PVPServerPasswordHandler.
/// Until the server has answered (not signed in, no connection, a failed request) PvP is
/// Unavailable.
/// </summary>
public class PVPManager : ISaveable
{
    public enum PVPAvailability
    {
        /// <summary>No answer from the server: the PvP button is hidden.</summary>
        Unavailable,
        /// <summary>The server answered, but no league is running now (PVPAvailableMenu tells when).</summary>
        WaitingForLeague,
        FightAvailable
    }

    /// <summary>
    /// Set Cancel to drop the callback of a pending request, e.g. when its menu is destroyed.
    /// </summary>
    public class CancellationToken
    {
        public bool Cancel;
    }

    /// <summary>
    /// Deck slots form a grid on each side of the field: slot = column * DeckRows + row. Column 0
    /// is the front line, nearest the middle of the field (x = 0); the right team is the mirror of
    /// the left one.
    /// </summary>
    private const int DeckRows = 4;
    private const float DeckFrontLineX = 60f;
    private const float DeckColumnStepX = 30f;
    private const float DeckFirstRowZ = 20f;
    private const float DeckRowStepZ = 22f;

    private static readonly PVPManager instance = new PVPManager();

    private readonly List<UnityWebRequest> activeRequests = new List<UnityWebRequest>();

    private PVPManager()
    {
        PVPAvailabilityState = PVPAvailability.Unavailable;
        UsersWithDroppedItems = new HashSet<string>();
    }

    public static PVPManager Instance
    {
        get { return instance; }
    }

    public event Action AvailabilityChanged = () => { };

    public PVPAvailability PVPAvailabilityState { get; private set; }

    /// <summary>
    /// League of the last server answer, 0 before the first one.
    /// </summary>
    public int LastKnownLeague { get; private set; }

    /// <summary>
    /// Set once the player has opened the PvP menu; until then the PvP button shows a hint.
    /// </summary>
    public bool PVPStudied { get; set; }

    /// <summary>
    /// Set when anything the server keeps for the player's deck changed (unit upgrades, bus parts,
    /// paint); the deck is sent with the next successful state request.
    /// </summary>
    public bool NeedSendDeck { get; set; }

    /// <summary>
    /// Opponents whose fight already dropped in-battle items; a rematch drops none.
    /// </summary>
    public HashSet<string> UsersWithDroppedItems { get; private set; }

    private static string ServerUrl(string command)
    {
        return string.Format("https://pvp.example/{0}/{1}", Game.IsProduction ? "prod" : "test", command);
    }

    #region Requests

    /// <summary>
    /// Asks the server for the league state. Without a leaderboard sign-in there is no PvP player,
    /// so the state becomes Unavailable without a request.
    /// </summary>
    public void RequestState()
    {
        // Before the profile is loaded there is nothing to ask for; PVPScheduler asks once it is.
        if (ConfigAndDateLoader.Instance.AllLoadStatus != ConfigAndDateLoader.LoadOperation.Success)
            return;

        if (!Leaderboards.LeaderboardService.Instance.IsAuthenticated)
        {
            SetAvailability(PVPAvailability.Unavailable);
            return;
        }

        Game.Instance.StartCoroutine(CoExecuteCommand("state", new JObject(), null, answer =>
        {
            LastKnownLeague = answer.Value<int?>("league") ?? LastKnownLeague;
            long? endsAt = answer.Value<long?>("leagueEndsAt");
            PVPScheduler.Instance.SetLeagueEnd(endsAt.HasValue
                ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(endsAt.Value)
                : DateTime.MinValue);
            SetAvailability(answer.Value<bool?>("leagueActive") == true ? PVPAvailability.FightAvailable : PVPAvailability.WaitingForLeague);
            if (NeedSendDeck)
            {
                SendDeck();
            }
        }, code => SetAvailability(PVPAvailability.Unavailable)));
    }

    /// <summary>
    /// Sends the deck the player takes to battle (the units selected for battle, in slot order,
    /// with their upgrades) and the bus, so that other players fight this deck.
    /// </summary>
    private void SendDeck()
    {
        List<PVPUnit> deck = UnitsManager.Instance.UnitsSelectedForBattle
            .Select((type, slot) => new PVPUnit(type, (byte)slot)).ToList();
        JObject args = new JObject();
        args["deck"] = PVPUnitsSerializer.Serialize(deck, PVPUnitsSerializer.PVPUnitsSerializerOptions.WithUpgradeRates);
        args["bus"] = BusManager.Instance.GetBusInfoForPVPServer();
        Game.Instance.StartCoroutine(CoExecuteCommand("deck", args, null, answer => NeedSendDeck = false, code => { }));
    }

    /// <summary>
    /// Asks for opponents for a fight in the given mode. onFound gets the battle settings, or null
    /// when the server gave none or could not be reached.
    /// </summary>
    public void RequestOpponents(PVPBattleSettings.BattleMode mode, CancellationToken token, Action<PVPBattleSettings> onFound)
    {
        JObject args = new JObject();
        args["mode"] = mode.ToString();
        Game.Instance.StartCoroutine(CoExecuteCommand("opponents", args, token, answer =>
        {
            List<PVPEnemy> enemies = new List<PVPEnemy>();
            foreach (JObject jEnemy in (answer["enemies"] as JArray ?? new JArray()).OfType<JObject>())
            {
                enemies.Add(ParseEnemy(jEnemy));
            }
            if (enemies.Count == 0)
            {
                onFound(null);
                return;
            }
            List<PVPUnit> playerDeck = UnitsManager.Instance.UnitsSelectedForBattle
                .Select((type, slot) => new PVPUnit(type, (byte)slot)).ToList();
            onFound(new PVPBattleSettings(mode, playerDeck, enemies, answer.Value<int?>("instaPromoteWins") ?? 0, LastKnownLeague));
        }, code => onFound(null)));
    }

    /// <summary>
    /// An enemy as the server sends it: its deck as base64 of the full unit layout, and its bus as
    /// BusManager.GetBusInfoForPVPServer writes it (paint, then part id and position pairs).
    /// </summary>
    private static PVPEnemy ParseEnemy(JObject jEnemy)
    {
        byte[] deckBytes = Convert.FromBase64String(jEnemy.Value<string>("deck") ?? string.Empty);
        List<PVPUnit> deck = PVPUnitsSerializer.Deserialize(deckBytes, PVPUnitsSerializer.PVPUnitsSerializerOptions.WithUpgradeRates);

        int[] bus = (jEnemy["bus"] as JArray ?? new JArray()).Select(t => (int)t).ToArray();
        PaintManager.Paint paint = bus.Length > 0 ? (PaintManager.Paint)bus[0] : PaintManager.Paint.none;
        List<OwnedPart> parts = new List<OwnedPart>();
        for (int i = 1; i + 1 < bus.Length; i += 2)
        {
            OwnedPart part = new OwnedPart(CarPartsPacker.UnpackCarPartIdFromByte((byte)bus[i]));
            part.SetToCar(CarId.Bus1, bus[i + 1]);
            parts.Add(part);
        }

        return new PVPEnemy(jEnemy.Value<string>("userId"), jEnemy.Value<string>("nick"), deck, paint, parts,
            jEnemy.Value<bool?>("defeated") == true);
    }

    /// <summary>
    /// Reports a won user fight. The opponent's items have dropped now, so a rematch drops none.
    /// onFinished runs when the server has answered (either way) unless the token was cancelled.
    /// </summary>
    public void EndFightUser(string userId, CancellationToken token, Action onFinished)
    {
        UsersWithDroppedItems.Add(userId);
        JObject args = new JObject();
        args["enemy"] = userId;
        Game.Instance.StartCoroutine(CoExecuteCommand("endFightUser", args, token, answer => onFinished(), code => onFinished()));
    }

    /// <summary>
    /// Reports the rivals defeated in a room fight (all of this run, including earlier ones).
    /// </summary>
    public void EndFightRoom(string[] defeatedUserIds)
    {
        foreach (string userId in defeatedUserIds)
        {
            UsersWithDroppedItems.Add(userId);
        }
        JObject args = new JObject();
        args["defeated"] = new JArray(defeatedUserIds);
        Game.Instance.StartCoroutine(CoExecuteCommand("endFightRoom", args, null, answer => { }, code => { }));
    }

    /// <summary>
    /// Posts {cmd, userId, password, args...} as JSON and hands the JSON answer to onSuccess, or
    /// the HTTP status to onFailed (0 when the server was not reached or the answer was not JSON).
    /// A cancelled token calls neither.
    /// </summary>
    private IEnumerator CoExecuteCommand(string command, JObject args, CancellationToken token, Action<JObject> onSuccess, Action<long> onFailed)
    {
        PVPServerPasswordHandler.Instance.EnsurePassword();
        args["cmd"] = command;
        args["userId"] = Leaderboards.LeaderboardService.Instance.PlayerId;
        args["password"] = PVPServerPasswordHandler.Instance.Password;

        UnityWebRequest request = new UnityWebRequest(ServerUrl(command), UnityWebRequest.kHttpVerbPOST);
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(args.ToString(Formatting.None)));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        activeRequests.Add(request);

        Debug.LogFormat("PVPManager, command {0}", command);
        yield return request.SendWebRequest();

        // CleanupBeforeOnLoad aborts and forgets the requests of the previous profile.
        bool wasAborted = !activeRequests.Remove(request);
        try
        {
            if (wasAborted || (token != null && token.Cancel))
                yield break;

            if (request.isNetworkError || request.responseCode != 200L)
            {
                Debug.LogWarningFormat("PVPManager, command {0} failed: {1} {2}", command, request.responseCode, request.error);
                onFailed(request.isNetworkError ? 0L : request.responseCode);
                yield break;
            }

            JObject answer = null;
            try
            {
                answer = JObject.Parse(request.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("PVPManager, command {0}, invalid answer: {1}", command, e.Message);
            }

            if (answer == null)
                onFailed(0L);
            else
                onSuccess(answer);
        }
        finally
        {
            request.Dispose();
        }
    }

    private void SetAvailability(PVPAvailability state)
    {
        if (PVPAvailabilityState == state)
            return;
        PVPAvailabilityState = state;
        AvailabilityChanged();
    }

    #endregion

    /// <summary>
    /// Field position of a deck slot for the given side (see DeckRows); y is 0.
    /// </summary>
    public Vector3 GetUnitPosition(int position, UnitTeam team)
    {
        int column = position / DeckRows;
        int row = position % DeckRows;
        float x = DeckFrontLineX + column * DeckColumnStepX;
        float z = DeckFirstRowZ + row * DeckRowStepZ;
        return new Vector3(team == UnitTeam.Right ? x : -x, 0f, z);
    }

    #region ISaveable

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverLocal.SaveItem("PVPManager.needSendDeck", NeedSendDeck);
        saverLocal.SaveItem("PVPManager.lastKnownLeague", LastKnownLeague);
        saverServer.SaveItem("PVPManager.studied", PVPStudied);
        saverServer.SaveItem("PVPManager.usersWithDroppedItems", new JArray(UsersWithDroppedItems.ToArray()));
    }

    public void CleanupBeforeOnLoad()
    {
        foreach (UnityWebRequest request in activeRequests)
        {
            request.Abort();
        }
        activeRequests.Clear();
        PVPAvailabilityState = PVPAvailability.Unavailable;
        UsersWithDroppedItems = new HashSet<string>();
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // A new or loaded profile has no deck on the server yet as far as this device knows.
        NeedSendDeck = loaderLocal.LoadItem("PVPManager.needSendDeck", true);
        LastKnownLeague = loaderLocal.LoadItem("PVPManager.lastKnownLeague", 0);
        PVPStudied = loaderServer.LoadItem("PVPManager.studied", false);
        JArray dropped = loaderServer.LoadItem("PVPManager.usersWithDroppedItems", new JArray());
        UsersWithDroppedItems = new HashSet<string>(dropped.Select(t => (string)t));
    }

    #endregion
}
