// Stand-in for EPiServer CMS 6: property settings (attributes, container, admin control base) and DDS attributes.
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace EPiServer.Core.PropertySettings
{
    public interface IPropertySettings
    {
        IPropertySettings Copy();
        IPropertySettings GetDefaultValues();
        Guid Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PropertySettingsAttribute : Attribute
    {
        public PropertySettingsAttribute(Type settingsType, bool useGlobalSettings)
        {
            SettingsType = settingsType;
            UseGlobalSettings = useGlobalSettings;
        }

        public Type SettingsType { get; private set; }
        public bool UseGlobalSettings { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PropertySettingsUIAttribute : Attribute
    {
        public Type AdminControl { get; set; }
    }

    public class PropertySettingsWrapper
    {
        public IPropertySettings PropertySettings { get; set; }
    }

    public class PropertySettingsContainer
    {
        private readonly Dictionary<Type, PropertySettingsWrapper> _settings = new Dictionary<Type, PropertySettingsWrapper>();

        public void AddSettings(IPropertySettings settings)
        {
            _settings[settings.GetType()] = new PropertySettingsWrapper { PropertySettings = settings };
        }

        public PropertySettingsWrapper GetSetting(Type settingsType)
        {
            PropertySettingsWrapper wrapper;
            _settings.TryGetValue(settingsType, out wrapper);
            return wrapper;
        }
    }

    public abstract class PropertySettingsControlBase : Control, INamingContainer
    {
        public abstract void LoadSettingsUI(IPropertySettings propertySettings);
        public abstract void UpdateSettings(IPropertySettings propertySettings);
    }
}

namespace EPiServer.Data.Dynamic
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EPiServerDataContractAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EPiServerDataMemberAttribute : Attribute
    {
    }
}
