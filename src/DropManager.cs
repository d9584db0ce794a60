/*
 * Draws random values and weighted drops from named random generators. Some generator states are
 * kept in the server save, so their sequences continue after a reload. Common is always created
 * fresh and never saved. Every other seed except None gets its generator in OnLoad, from the save
 * when present or otherwise seeded from Common. CleanupBeforeOnLoad must run before OnLoad,
 * because OnLoad adds entries and the dictionary rejects duplicate keys. Saved generators go
 * through BinaryFormatter, with a surrogate for runtimes whose Random is not serializable and a
 * binder that accepts only Random on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SaveGame;

public class DropManager:ISaveable
{
    private static DropManager instance = new DropManager();

    public enum RandomSeed
    {
        None,
        Common,
        PackRewards,
        Roulette,
        Craft,
        LegBoxRewards
    }

    sealed class RandomOnlyBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Any type name other than System.Random makes deserialization throw, so a saved entry
            // can only produce a Random.
            if (typeName == typeof(Random).FullName)
                return typeof(Random);

            throw new SerializationException("Unexpected type in saved random state: " + typeName);
        }
    }

    /// <summary>
    /// Until OnLoad runs, only Common is present; asking for any other seed throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<RandomSeed, Random> randomGenerators;

    public DropManager()
    {
        randomGenerators = new Dictionary<RandomSeed, Random>()
        {
            {RandomSeed.Common, new Random()}
        };
    }

    public static DropManager Instance
    {
        get
        {
            return instance;
        }
    }

    public static TDropType GenerateDrop<TDropType>(int count, Func<int, TDropType> dropFunc, Func<int, int> weightFunc)
    {
        return Instance.GenerateBySeed(count, dropFunc, weightFunc, RandomSeed.Common);
    }

    /// <summary>
    /// Weighted pick over indices 0 to count-1. A number in [0, total weight) is drawn, and the
    /// first index whose running weight exceeds it wins. Weights 1, 3 and 6 give a total of 10: a
    /// draw of 0 picks index 0, 1 to 3 pick index 1, and 4 to 9 pick index 2. weightFunc is called
    /// twice for each index.
    /// </summary>
    public TDropType GenerateBySeed<TDropType>(int count, Func<int, TDropType> dropFunc, Func<int, int> weightFunc, RandomSeed seed)
    {
        if (count == 0)
            return default(TDropType);

        var weightSum = 0;
        for (var i = 0; i < count; i++)
            weightSum += weightFunc(i);

        int chanceSum = randomGenerators[seed].Next(0, weightSum);

        int currentWeight = 0;
        for (var i = 0; i < count; i++)
        {
            currentWeight += weightFunc(i);
            if (chanceSum < currentWeight)
                return dropFunc(i);
        }

        // Reached when every weight is zero: Next(0, 0) returns 0, no running sum exceeds it, and
        // the last index is returned.
        return dropFunc(count - 1);
    }

    /// <summary>
    /// max is exclusive, as in Random.Next.
    /// </summary>
    public int RandomInt(int min, int max, RandomSeed seed)
    {
        return randomGenerators[seed].Next(min, max);
    }

    public float RandomFloat(float min, float max, RandomSeed seed)
    {
        // Scales NextDouble into [min, max): min 2, max 5 and a draw of 0.5 give 3.5.
        return Convert.ToSingle(min + randomGenerators[seed].NextDouble() * (max - min));
    }

    public void CleanupBeforeOnLoad()
    {
        randomGenerators.Clear();
        randomGenerators.Add(RandomSeed.Common, new Random());
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        BinaryFormatter bf = new BinaryFormatter();
        bf.SurrogateSelector = RandomSurrogate.WhereNotSerializable();
        bf.Binder = new RandomOnlyBinder();
        foreach (RandomSeed seed in Enum.GetValues(typeof(RandomSeed)))
        {
            // Common keeps the generator made at cleanup, so it is never restored from the save.
            if (seed == RandomSeed.None || seed == RandomSeed.Common)
                continue;

            string str;
            if (loaderServer.LoadItem("DropManager.Random." + seed.ToString(), out str))
            {
                var toDecode_byte = Convert.FromBase64String(str);
                using (MemoryStream ms = new MemoryStream(toDecode_byte))
                {
                    randomGenerators.Add(seed, (Random)bf.Deserialize(ms));
                }
            }
            else
            {
                // A seed without saved state gets a generator seeded from a value drawn from
                // Common.
                Random rnd = new Random(RandomInt(0, int.MaxValue, RandomSeed.Common));
                randomGenerators.Add(seed, rnd);
            }
        }
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        BinaryFormatter bf = new BinaryFormatter();
        bf.SurrogateSelector = RandomSurrogate.WhereNotSerializable();
        foreach (var item in randomGenerators)
        {
            // Common and None are not stored. Every other generator is saved as Base64 of the
            // formatter output, under the key that OnLoad reads.
            if (item.Key == RandomSeed.None || item.Key == RandomSeed.Common)
                continue;

            byte[] dataToSerialize;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bf.Serialize(memoryStream, item.Value);
                dataToSerialize = memoryStream.ToArray();
            }
            string serialized = Convert.ToBase64String(dataToSerialize);
            saverServer.SaveItem("DropManager.Random." + item.Key.ToString(), serialized);
        }
    }
    /// <summary>
    /// Runtimes whose System.Random is not [Serializable] (Mono's newer class libraries) get a surrogate
    /// that writes and reads its private state fields, so saved generators survive as they do elsewhere.
    /// </summary>
    sealed class RandomSurrogate : ISerializationSurrogate
    {
        /// <summary>
        /// Read once: every private instance field of Random, which the surrogate copies by name on
        /// save and on load.
        /// </summary>
        static readonly FieldInfo[] Fields = typeof(Random).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

        public static SurrogateSelector WhereNotSerializable()
        {
            // Returning null leaves the formatter on its default handling when Random is already
            // serializable.
            if (typeof(Random).IsSerializable)
                return null;
            var selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(Random), new StreamingContext(StreamingContextStates.All), new RandomSurrogate());
            return selector;
        }

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            foreach (var f in Fields)
                info.AddValue(f.Name, f.GetValue(obj));
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // The saved values are written back into the object the formatter supplies, and that
            // same object is returned.
            foreach (var f in Fields)
                f.SetValue(obj, info.GetValue(f.Name, f.FieldType));
            return obj;
        }
    }
}
