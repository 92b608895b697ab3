/*
 * Handles fun events of type Promotion by parsing the event's JSON parameter into ParamData.
 * Initialize stores the entry, and OnStart and OnParamChanged reparse it. A parse failure is
 * logged and leaves Param null, which IsValid reports. GetAffector hands out a cached Affector
 * whose Affect does nothing, so it only carries the parsed data.
 */
using UnityEngine;
using System;
using Domain;
using Common.Logging;
using PelvarelLib.GameData;

namespace Mivorio
{
    [FunEventHandler("Promotion", true)]
    public class FePromotion : IFunEventHandler
    {
        public class ParamData
        {
            public string Title;
            public string Message;
            public string Icon;
            public string ExternalLink;
            public DateTime EndTime;

            public bool CheckValid()
            {
                return true;
            }
        }

        public class Affector : IFunEventAffector
        {
            ParamData _paramData;

            public Affector(ParamData paramData)
            {
                _paramData = paramData;
            }

            public void Affect(object target)
            {
            }

            public ParamData GetParamData()
            {
                return _paramData;
            }
        }

        ILog _logger;
        FunEventEntry _entry;
        ParamData _paramData;

        public FePromotion()
        {
            _logger = LogManager.GetLogger("FePromotion");
        }

        public bool IsValid
        {
            get
            {
                return _paramData != null;
            }
        }

        public ParamData Param
        {
            get
            {
                return _paramData;
            }
        }

        public void Initialize(FunEventEntry entry, object arg)
        {
            _entry = entry;
        }

        public void ParseParam()
        {
            ParamData param = null;
            try
            {
                var value = GameDataJsonSerializerSettings.Value;
                // Any exception from deserializing is logged with the entry id and handler type
                // and leaves param null.
                param = Newtonsoft.Json.JsonConvert.DeserializeObject<ParamData>(_entry.Param, value);
            }
            catch( Exception e )
            {
                _logger.ErrorFormat("FePromotion Param is invalid. id={0}, type={1}", e, _entry.Id, _entry.HandlerType);
            }

            if( param != null && !param.CheckValid() )
            {
                _logger.ErrorFormat("FePromotion param is invalid. id={0}, type={1}, param={2}", _entry.Id, _entry.Data.Type, _entry.Param);
                param = null;
            }

            _paramData = param;
            // Clearing the cached affector makes the next GetAffector wrap the newly parsed data
            // instead of the old data.
            _affector = null;
        }

        public void OnParamChanged()
        {
            ParseParam();
        }

        public void OnStart()
        {
            ParseParam();
        }

        public void OnStop()
        {
        }

        Affector _affector;

        public IFunEventAffector GetAffector()
        {
            // Built on first request and reused until the next parse; if parsing failed, it wraps
            // null.
            if( _affector == null )
                _affector = new Affector(_paramData);
            return _affector;
        }
    }
}
