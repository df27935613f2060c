// Stand-in for the DOTween plug-in: the launcher imports its namespace and calls nothing in it.
// C# knows a namespace only by a type in it, hence the one internal placeholder.
namespace DG.Tweening
{
    internal class Placeholder { }
}
