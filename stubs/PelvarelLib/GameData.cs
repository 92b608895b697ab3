// Stand-in for PelvarelLib.GameData: game data tables and the loader that fills them from protobuf streams.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using ProtoBuf.Meta;

namespace PelvarelLib.GameData
{
    public interface IGameTableData<TKey>
    {
        TKey Id { get; }
        void Loaded();
    }

    public interface IGameNonTableData
    {
        void Loaded();
    }

    public static class GameDataJsonSerializerSettings
    {
        public static readonly JsonSerializerSettings Value = new JsonSerializerSettings();
    }

    public abstract class GameDataTable<TKey, TValue> where TValue : IGameTableData<TKey>
    {
        private readonly Dictionary<TKey, TValue> _rows = new Dictionary<TKey, TValue>();

        public IEnumerable<TValue> Values
        {
            get { return _rows.Values; }
        }

        public TValue TryGet(TKey id)
        {
            TValue value;
            return _rows.TryGetValue(id, out value) ? value : default(TValue);
        }

        public bool ContainsKey(TKey id)
        {
            return _rows.ContainsKey(id);
        }

        protected virtual void Loaded()
        {
        }

        internal void Fill(IEnumerable<TValue> rows)
        {
            foreach (var row in rows)
                _rows.Add(row.Id, row);
            Loaded();
        }
    }

    public abstract class GameDataLoader
    {
        private string _loadingName;

        public TypeModel TypeModel { get; set; }
        public Func<string, Stream> StreamLoader { get; set; }
        public event Action<string, Exception> Error;

        public virtual IEnumerable<Action> LoadActions()
        {
            yield break;
        }

        // Runs each load action in turn, one a step, reporting a failed data set through Error.
        public IEnumerator ProcessLoad(Action<float> onProgress)
        {
            var actions = new List<Action>(LoadActions());
            for (int i = 0; i < actions.Count; i++)
            {
                try
                {
                    actions[i]();
                }
                catch (Exception e)
                {
                    if (Error != null)
                        Error(_loadingName, e);
                }

                if (onProgress != null)
                    onProgress((float)(i + 1) / actions.Count);
                yield return null;
            }
        }

        public void LoadProtobufTable<TKey, TValue>() where TValue : IGameTableData<TKey>
        {
            var rows = Read<List<TValue>>(typeof(TValue).Name);
            var field = StaticField(typeof(TValue), "Table");
            var table = (GameDataTable<TKey, TValue>)Activator.CreateInstance(field.FieldType);
            table.Fill(rows);
            field.SetValue(null, table);
            foreach (var row in rows)
                row.Loaded();
        }

        public void LoadProtobufNonTable<T>() where T : IGameNonTableData
        {
            var data = Read<T>(typeof(T).Name);
            data.Loaded();
            StaticField(typeof(T), "Data").SetValue(null, data);
        }

        private T Read<T>(string name)
        {
            _loadingName = name;
            using (var stream = StreamLoader(name))
                return (T)TypeModel.Deserialize(stream, null, typeof(T));
        }

        private static FieldInfo StaticField(Type type, string name)
        {
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (field == null)
                throw new InvalidOperationException(type.Name + " has no static " + name);
            return field;
        }
    }
}
