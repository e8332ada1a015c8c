// Stand-in for Malee's ReorderableAttribute: marks a ReorderableArray field for the inspector; no effect here.
namespace Malee
{
    public class ReorderableAttribute : System.Attribute
    {
    }
}
