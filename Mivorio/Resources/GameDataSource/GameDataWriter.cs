/*
 * Command-line tool that turns JSON game data into protobuf files. For each JSON file it finds the
 * data type with the same simple name, deserializes the text as that type or a list of it, and
 * serializes the value with DomainProtobufSerializer. It exits with 0 when every file was written,
 * and with 1 at the first file that has no matching type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain;
using Mivorio;
using PelvarelLib.GameData;

namespace GameDataWriter
{
    /// <summary>
    /// Reads every &lt;TypeName&gt;.json of this folder with the client's GameDataJsonSerializer (a table is an
    /// array of rows, any other data set one object) and writes ../GameData/&lt;TypeName&gt;.bytes with the
    /// Domain's protobuf type model, the form the game data loader reads.
    /// Run: dotnet run --project Mivorio/Resources/GameDataSource
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A first argument replaces the source folder; otherwise the source is the nearest
            // folder above the build output that holds GameDataWriter.csproj.
            var sourceDir = args.Length > 0 ? args[0] : FindSourceDir();
            var targetDir = Path.GetFullPath(Path.Combine(sourceDir, "..", "GameData"));
            // Added to the shared settings before any file is read, so BigInteger fields parse
            // from a JSON number or string.
            GameDataJsonSerializerSettings.Value.Converters.Add(new BigIntegerJsonConvertor());

            // Keyed by simple name, so two data types with the same name make ToDictionary throw
            // before any file is written.
            var dataTypes = typeof(GameConst).Assembly.GetTypes()
                .Where(t => typeof(IGameNonTableData).IsAssignableFrom(t) || t.GetInterfaces().Any(IsTableRow))
                .ToDictionary(t => t.Name);
            var model = new DomainProtobufSerializer();

            // Ordinal ordering keeps the processing and console order the same on every platform.
            foreach (var path in Directory.GetFiles(sourceDir, "*.json").OrderBy(p => p, StringComparer.Ordinal))
            {
                var name = Path.GetFileNameWithoutExtension(path);
                Type type;
                if (dataTypes.TryGetValue(name, out type) == false)
                {
                    Console.Error.WriteLine("No game data type named " + name);
                    // Files handled earlier in the loop have already been written.
                    return 1;
                }

                var readType = type.GetInterfaces().Any(IsTableRow) ? typeof(List<>).MakeGenericType(type) : type;
                var value = GameDataJsonSerializer.Deserialize(File.ReadAllText(path), readType);
                using (var stream = new MemoryStream())
                {
                    model.Serialize(stream, value);
                    // The GameData folder must already exist, because WriteAllBytes does not
                    // create it; an existing file is replaced.
                    File.WriteAllBytes(Path.Combine(targetDir, name + ".bytes"), stream.ToArray());
                }
                Console.WriteLine("{0}.bytes", name);
            }
            return 0;
        }

        private static bool IsTableRow(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IGameTableData<>);
        }

        private static string FindSourceDir()
        {
            // Climbs parent folders until one holds the project file or the root has been passed.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "GameDataWriter.csproj")))
                    return dir.FullName;
            }
            throw new DirectoryNotFoundException("GameDataWriter.csproj not found above " + AppContext.BaseDirectory);
        }
    }
}
