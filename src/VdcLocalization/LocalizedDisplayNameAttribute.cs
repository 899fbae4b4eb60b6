using System.ComponentModel;

namespace VdcLocalization
{
    /// <summary>
    /// Display name taken from the localized resources: the constructor gets the resource key, the
    /// text is looked up in the current UI culture each time DisplayName is read.
    /// </summary>
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string _resourceKey;

        public LocalizedDisplayNameAttribute(string resourceKey)
        {
            _resourceKey = resourceKey;
        }

        public override string DisplayName
        {
            get
            {
                // A key missing from the resources is shown as the key itself.
                return Resources.ResourceManager.GetString(_resourceKey, Resources.Culture) ?? _resourceKey;
            }
        }
    }
}
