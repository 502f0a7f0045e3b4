/*
 * The grades modal's layout: one content box in the site modal on every platform, made through
 * the host on each mount.
 */
namespace NewUI
{
    public sealed class GradesModalComposition : IGradesModalComposition
    {
        private readonly IGradesModalCompositionHost host;

        public GradesModalComposition(IGradesModalCompositionHost host)
        {
            this.host = host;
        }

        public void Mount()
        {
            host.MountBox();
        }
    }
}
