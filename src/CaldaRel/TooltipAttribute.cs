/*
 * Attribute that attaches a settable tooltip string to whatever it decorates.
 */
using System;

namespace CaldaRel
{
  public class TooltipAttribute : Attribute
  {
    public TooltipAttribute(string tooltip)
    {
      Tooltip = tooltip;
    }

    public string Tooltip { get; set; }
  }
}
