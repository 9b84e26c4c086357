/*
 * Describes one header action button registered through AppState.AddRightNavigationItem: label,
 * icon name, icon colour and an async click handler.
 */
namespace MelbeVio.Client.Services
{
    public class RightNavigationActionItem
    {
        public string Text { get; set; } = "????";
        public string Icon { get; set; } = "trash-outline";
        public string IconColor { get; set; } = "primary";


        public RightNavigationActionItem() { }

        public Func<Task> OnClickFunction { get; set; }

    }
}
