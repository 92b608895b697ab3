/*
 * Matches timed event records to handler classes found by reflection. FunEventHandlerAttribute's
 * static constructor scans the loaded assemblies once and maps each attribute's EventTypeName to
 * its class. FunEventEntry.CreateFrom looks up the record's Type in that map and wraps the record
 * and the class, and CreateHandler later instantiates and initializes the handler.
 */
using System;
using Domain;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Data = Domain.TrackableFunEvent;

namespace Domain
{
    public class FunEventEntry
    {
        public IFunEvent Data { get; set; }
        public Type HandlerType { get; set; }
        public IFunEventHandler Handler { get; set; }

        /// <summary>
        /// Reads the attribute through reflection on every access rather than caching it.
        /// </summary>
        public FunEventHandlerAttribute Attr => (FunEventHandlerAttribute)Attribute.GetCustomAttribute(HandlerType, typeof(FunEventHandlerAttribute));

        public int Id => Data.Id;
        public DateTime StartTime => Data.StartTime;
        public DateTime EndTime => Data.EndTime;
        public string Param => Data.Param;

        public void CreateHandler(object arg)
        {
            // HandlerType needs a public parameterless constructor, and the new handler receives
            // this entry and arg.
            Handler = Activator.CreateInstance(HandlerType) as IFunEventHandler;
            Handler.Initialize(this, arg);
        }

        public static FunEventEntry CreateFrom(IFunEvent data)
        {
            // Returns null for event types with no registered handler and for records whose
            // StartTime is not before EndTime.
            Type handlerType = FunEventHandlerAttribute.GetFunEventHandlerType(data.Type);
            if (handlerType == null)
                return null;

            if (data.StartTime >= data.EndTime)
                return null;

            // The cast to TrackableFunEvent throws InvalidCastException for any other IFunEvent
            // implementation.
            return new FunEventEntry()
            {
                Data = (Data)data,
                HandlerType = handlerType,
            };
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FunEventHandlerAttribute : Attribute
    {
        public string EventTypeName { get; private set; }
        public bool IsClientHandle { get; private set; }

        public FunEventHandlerAttribute(string eventTypeName, bool isClientHandle = false)
        {
            this.EventTypeName = eventTypeName;
            this.IsClientHandle = isClientHandle;
        }

        private static Dictionary<string, Type> _funEventHandlerTypes = new Dictionary<string, Type>();

        static FunEventHandlerAttribute()
        {
            GatherFunEventHandlerType();
        }

        public static Type GetFunEventHandlerType(string eventTypeName)
        {
            Type handlerType = null;
            if (_funEventHandlerTypes.TryGetValue(eventTypeName, out handlerType))
                return handlerType;
            return null;
        }

        private static void GatherFunEventHandlerType()
        {
            // Only assemblies already loaded when the attribute type is first used are scanned.
            // Two classes with the same EventTypeName make Add throw, which surfaces as a
            // TypeInitializationException.
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany((assembly) => assembly.GetTypes()).ToList();
            foreach (Type t in types)
            {
                var attr = (FunEventHandlerAttribute)Attribute.GetCustomAttribute(t, typeof(FunEventHandlerAttribute));
                if (attr != null)
                {
                    _funEventHandlerTypes.Add(attr.EventTypeName, t);
                }
            }
        }
    }
}
