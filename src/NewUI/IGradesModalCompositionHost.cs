/*
 * The grades modal as its composition sees it: the box to make for the sheet's content.
 */
namespace NewUI
{
    public interface IGradesModalCompositionHost
    {
        void MountBox();
    }
}
