// Stand-in for Panuon.UI.Silver.Core's ReadOnlyColumn attribute (the library is not served here):
// marks a property to be shown as a read-only column where a data grid generates its columns from
// the type. It only marks: nothing in LorlaTec reads it.
using System;

namespace Panuon.UI.Silver.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReadOnlyColumnAttribute : Attribute
    {
    }
}
