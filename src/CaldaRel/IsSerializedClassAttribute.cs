/*
 * Attribute that marks a class with a settable flag saying whether it is serialized.
 */
using System;

namespace CaldaRel
{
  public class IsSerializedClassAttribute : Attribute
  {
    public IsSerializedClassAttribute(bool isSerialized)
    {
      IsSerialized = isSerialized;
    }
    public bool IsSerialized { get; set; }
  }
}
