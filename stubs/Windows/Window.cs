// Stand-in for WPF's System.Windows.Window, which doesn't run here: only the type, so that the
// library's "owner" parameters resolve under Mono. No UI is drawn.
namespace System.Windows
{
    public class Window
    {
    }
}
