/*
 * The platform's layout of the grades modal: mounting it.
 */
namespace NewUI
{
    public interface IGradesModalComposition
    {
        void Mount();
    }
}
