/*
 * Read-only tab metadata: a title, a startup flag and an index position.
 */
namespace QuateRix.Common.UI.ViewModels
{
    public interface ITabItemViewModel
    {
        string Title { get; }

        bool IsStartupTab { get; }

        int TabItemIndex { get; }
    }
}
