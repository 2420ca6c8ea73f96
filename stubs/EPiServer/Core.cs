// Stand-in for EPiServer CMS 6: properties (value, state, settings), page references and translations.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using EPiServer.Core.PropertySettings;
using EPiServer.Web.PropertyControls;

namespace EPiServer.Core
{
    public enum PropertyDataType
    {
        String,
        LongString
    }

    public interface IPropertyControl
    {
        PropertyData PropertyData { get; set; }
        PropertyDataCollection Properties { get; set; }
        RenderType RenderType { get; set; }
        void SetupControl();
        void ApplyEditChanges();
    }

    [Serializable]
    public abstract class PropertyData
    {
        public string Name { get; set; }
        public abstract object Value { get; set; }
        public abstract Type PropertyValueType { get; }
        public abstract PropertyDataType Type { get; }
        public virtual bool IsNull { get { return Value == null; } }
        public bool IsModified { get; set; }
        public bool IsReadOnly { get; set; }
        public PropertySettingsContainer SettingsContainer { get; set; }

        protected void Modified()
        {
            IsModified = true;
        }

        protected void ThrowIfReadOnly()
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("The property " + Name + " is read-only.");
            }
        }

        protected void SetPropertyValue(object value, Action setter)
        {
            ThrowIfReadOnly();
            setter();
        }

        protected abstract void SetDefaultValue();

        public virtual void Clear()
        {
            SetDefaultValue();
            Modified();
        }

        public abstract IPropertyControl CreatePropertyControl();

        public virtual PropertyData ParseToObject(string value)
        {
            var data = (PropertyData)Activator.CreateInstance(GetType());
            data.ParseToSelf(value);
            return data;
        }

        public virtual void ParseToSelf(string value)
        {
            Value = value;
        }

        public virtual void LoadData(object value)
        {
            Value = value;
        }

        public virtual object SaveData(PropertyDataCollection properties)
        {
            return Value;
        }
    }

    [Serializable]
    public class PropertyLongString : PropertyData
    {
        private string _value;

        public override object Value
        {
            get { return _value; }
            set
            {
                SetPropertyValue(value, () =>
                {
                    var text = value == null ? null : value.ToString();
                    if (text != _value)
                    {
                        _value = text;
                        Modified();
                    }
                });
            }
        }

        public override Type PropertyValueType { get { return typeof(string); } }
        public override PropertyDataType Type { get { return PropertyDataType.LongString; } }

        protected override void SetDefaultValue()
        {
            _value = null;
        }

        public override IPropertyControl CreatePropertyControl()
        {
            return new PropertyLongStringControl();
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> _properties = new Dictionary<string, PropertyData>();

        public void Add(string name, PropertyData value)
        {
            value.Name = name;
            _properties.Add(name, value);
        }

        public PropertyData this[string name]
        {
            get
            {
                PropertyData value;
                _properties.TryGetValue(name, out value);
                return value;
            }
        }
    }

    public class PageReference
    {
        public PageReference(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
        /// <summary>
        /// In this stub the start page is fixed at ID 1 and can be set, unlike EPiServer, which
        /// takes the start page from the site configuration.
        /// </summary>
        public static PageReference StartPage { get; set; } = new PageReference(1);
    }

    /// <summary>
    /// Translations here come only from AddTranslation, unlike EPiServer, whose LanguageManager
    /// reads them from the site's language files.
    /// </summary>
    public class LanguageManager
    {
        private readonly ConcurrentDictionary<string, string> _translations = new ConcurrentDictionary<string, string>();

        public static LanguageManager Instance { get; } = new LanguageManager();

        public void AddTranslation(string key, string text)
        {
            _translations[key] = text;
        }

        public string TranslateFallback(string key, string fallback)
        {
            string text;
            return _translations.TryGetValue(key, out text) ? text : fallback;
        }
    }
}

namespace EPiServer.SpecializedProperties
{
    [Serializable]
    public class PropertyUrl : EPiServer.Core.PropertyLongString
    {
        public override EPiServer.Core.IPropertyControl CreatePropertyControl()
        {
            return new PropertyUrlControl();
        }
    }
}
