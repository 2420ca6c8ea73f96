/*
 * A long-string page property, offered as a page definition type, whose edit and view control is a
 * HotSpotPropertyControl.
 */
using System;
using EPiServer.Core;
using EPiServer.PlugIn;

namespace SellaVia.ImageMap.Properties
{
    [Serializable]
    [PageDefinitionTypePlugIn(DisplayName = "HotSpot", Description = "Hot spot property")]
    public class HotSpotProperty : PropertyLongString
    {
        public override IPropertyControl CreatePropertyControl()
        {
            return new HotSpotPropertyControl();
        }
    }
}
