/*
 * A protobuf-net TypeModel that forwards its key lookup, serialize and deserialize calls by
 * reflection to the protected members of one lazily built RuntimeTypeModel. Build first registers
 * the BigInteger surrogate. It then adds each surrogate class found by scanning this assembly and
 * the TrackableData protobuf assembly, and finally a surrogate for each dictionary tracker
 * property of TrackableUserContextTracker. The model is built on the first forwarded call, after
 * which all instances share it.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;
using TrackableData;
using TrackableData.Protobuf;

namespace Domain
{
    /// <summary>
    /// The Domain's protobuf type model: every contract of the Domain with the tracker,
    /// BigInteger and interface surrogates registered. It hands each call on to one shared
    /// runtime model that is built on first use.
    /// </summary>
    public class DomainProtobufSerializer : TypeModel
    {
        /// <summary>
        /// Lazy's default mode lets only one thread run Build, even when the first calls race.
        /// </summary>
        private static readonly Lazy<RuntimeTypeModel> _model = new Lazy<RuntimeTypeModel>(Build);
        private static readonly MethodInfo _getKeyImpl = Method("GetKeyImpl");
        /// <summary>
        /// Serialize and Deserialize are looked up with exact parameter types so the reflection
        /// call gets that one overload; GetKeyImpl is found by name alone.
        /// </summary>
        private static readonly MethodInfo _serialize = Method("Serialize", typeof(int), typeof(object), typeof(ProtoWriter));
        private static readonly MethodInfo _deserialize = Method("Deserialize", typeof(int), typeof(object), typeof(ProtoReader));

        protected override int GetKeyImpl(Type type)
        {
            return (int)Invoke(_getKeyImpl, type);
        }

        protected override void Serialize(int key, object value, ProtoWriter dest)
        {
            Invoke(_serialize, key, value, dest);
        }

        protected override object Deserialize(int key, object value, ProtoReader source)
        {
            return Invoke(_deserialize, key, value, source);
        }

        /// <summary>
        /// Together with IncludeDateTimeKind in Build, this makes a DateTime's Kind part of what is
        /// written.
        /// </summary>
        protected override bool SerializeDateTimeKind()
        {
            return true;
        }

        private static object Invoke(MethodInfo method, params object[] args)
        {
            try
            {
                return method.Invoke(_model.Value, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the model's own exception with its original stack trace instead of the
                // reflection wrapper. The throw below never runs; it lets the method compile,
                // because the compiler cannot tell that Throw does not return.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static MethodInfo Method(string name, params Type[] types)
        {
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            return types.Length == 0
                ? typeof(RuntimeTypeModel).GetMethod(name, flags)
                : typeof(RuntimeTypeModel).GetMethod(name, flags, null, types, null);
        }

        private static RuntimeTypeModel Build()
        {
            var model = TypeModel.Create();
            model.IncludeDateTimeKind = true;
            // BigInteger is registered here and skipped in the scan below, so it is not added
            // twice.
            model.Add(typeof(BigInteger), false).SetSurrogate(typeof(BigIntegerSurrogate));

            // Every [ProtoContract] class named *Surrogate* with a pair of converters stands in for
            // the type its reverse converter returns.
            var assemblies = new[] { typeof(DomainProtobufSerializer).Assembly, typeof(TrackableDictionaryTrackerSurrogate<,>).Assembly };
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
            {
                // Open generic surrogates are skipped because the model needs closed types; the
                // dictionary tracker surrogate is closed per property further down.
                if (type.IsGenericTypeDefinition || type.Name.Contains("Surrogate") == false || type == typeof(BigIntegerSurrogate) ||
                    type.IsDefined(typeof(ProtoContractAttribute), false) == false)
                    continue;
                // The reverse converter is the public static [ProtoConverter] method whose single
                // parameter is the surrogate type itself. For SurrogateForIUserEventObserver that
                // is the Convert returning IUserEventObserver, so IUserEventObserver gets that
                // surrogate.
                var reverse = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                                  .FirstOrDefault(m => m.IsDefined(typeof(ProtoConverterAttribute), false) &&
                                                       m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == type);
                if (reverse != null)
                    model.Add(reverse.ReturnType, false).SetSurrogate(type);
            }

            // The dictionary trackers are the closed types that TrackableUserContextTracker holds.
            foreach (var property in typeof(TrackableUserContextTracker).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var propertyType = property.PropertyType;
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(TrackableDictionaryTracker<,>))
                {
                    // A property of type TrackableDictionaryTracker<K, V> gets
                    // TrackableDictionaryTrackerSurrogate<K, V>, closed over the same two type
                    // arguments.
                    var surrogate = typeof(TrackableDictionaryTrackerSurrogate<,>).MakeGenericType(propertyType.GetGenericArguments());
                    model.Add(propertyType, false).SetSurrogate(surrogate);
                }
            }
            return model;
        }
    }

    /// <summary>
    /// BigInteger on the wire: its two's complement bytes, little-endian.
    /// </summary>
    [ProtoContract]
    public class BigIntegerSurrogate
    {
        /// <summary>
        /// OverwriteList makes reading into an existing instance replace the array instead of
        /// appending to it.
        /// </summary>
        [ProtoMember(1, OverwriteList = true)]
        public byte[] Bytes;

        public static implicit operator BigIntegerSurrogate(BigInteger value)
        {
            // Example: 256 gives the bytes {0x00, 0x01}, and -1 gives {0xFF}.
            return new BigIntegerSurrogate { Bytes = value.ToByteArray() };
        }

        public static implicit operator BigInteger(BigIntegerSurrogate value)
        {
            // A missing surrogate or byte array reads back as zero.
            return value == null || value.Bytes == null ? BigInteger.Zero : new BigInteger(value.Bytes);
        }
    }
}
