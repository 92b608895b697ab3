/*
 * Sets up the domain game data loader for Unity. It adds JSON converters for Unity vector, rect
 * and color types to the shared serializer settings and sets the protobuf type model. It routes
 * load errors to the Unity error log and reads each data asset as a TextAsset's bytes.
 */
using System.Collections.Generic;
using System.IO;
using Domain;
using Newtonsoft.Json;
using PelvarelLib.GameData;
using ProtoBuf.Meta;
using UnityEngine;

namespace Mivorio
{
    public class GameDataLoader : DomainGameDataLoader
    {
        public GameDataLoader()
        {
            var converters = new List<JsonConverter>()
            {
                new Vector2JsonConvertor(),
                new Vector3JsonConvertor(),
                new Vector4JsonConvertor(),
                new RectJsonConvertor(),
                new ColorJsonConvertor(),
                new Color32JsonConvertor()
            };

            foreach (var converter in converters)
            {
                GameDataJsonSerializerSettings.Value.Converters.Add(converter);
            }
            
            this.TypeModel = new DomainProtobufSerializer();
            this.Error += this.Errored;
            this.StreamLoader = (assetName) =>
            {
                // Asset names are resolved under GameData/, and the stream wraps the asset's bytes
                // in memory.
                var data = G.ResourceManager.Load("GameData/" + assetName, typeof(TextAsset)) as TextAsset;
                return new MemoryStream(data.bytes);
            };
        }

        private void Errored(string gameDataName, System.Exception e)
        {
            UnityEngine.Debug.LogErrorFormat("GameDataLoader({0}) get exception : {1}", gameDataName, e);
        }
    }
}
