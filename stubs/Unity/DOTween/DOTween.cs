/* Stand-in for DOTween (namespace DG.Tweening): the game imports the namespace and uses none of it,
   so it holds only an empty marker class. */
namespace DG.Tweening
{
    public static class DOTween { }
}
