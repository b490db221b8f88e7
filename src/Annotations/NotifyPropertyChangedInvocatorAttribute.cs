/*
 * Empty marker attribute that may be placed only on methods.
 */
using System;

namespace Updater.Annotations
{
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
  }
}
