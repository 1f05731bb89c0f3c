// Stand-in for TaskDialogInterop (TaskDialog.dll), the Vista task dialog wrapper: only the members
// the main program calls. A plain WPF window shows the instruction, the text and one button per
// command button (plus Cancel when asked); closing it without a button counts as Cancel.
using System.Windows;
using System.Windows.Controls;

namespace TaskDialogInterop
{
    public enum VistaTaskDialogIcon { None, Information }

    public enum TaskDialogCommonButtons { None, Cancel }

    public enum TaskDialogSimpleResult { Cancel, Command }

    public class TaskDialogOptions
    {
        public Window Owner { get; set; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public string[] CommandButtons { get; set; }
        public VistaTaskDialogIcon MainIcon { get; set; }
        public string VerificationText { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
    }

    public class TaskDialogResult
    {
        public TaskDialogSimpleResult Result { get; set; }
        public int? CommandButtonResult { get; set; }
    }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(TaskDialogOptions options)
        {
            var result = new TaskDialogResult { Result = TaskDialogSimpleResult.Cancel };
            var win = new Window { Title = options.Title, SizeToContent = SizeToContent.WidthAndHeight, MaxWidth = 600, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = options.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen };
            if (options.Owner != null && options.Owner.IsLoaded)
                win.Owner = options.Owner;
            // MainIcon and VerificationText are ignored in this stub, so no icon or verification
            // check box appears, unlike TaskDialogInterop, which shows both.
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = options.MainInstruction, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new TextBlock { Text = options.Content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            for (int i = 0; options.CommandButtons != null && i < options.CommandButtons.Length; i++)
            {
                int index = i;
                var btn = new Button { Content = new AccessText { Text = options.CommandButtons[i] }, Margin = new Thickness(0, 2, 0, 2), Padding = new Thickness(6, 3, 6, 3), HorizontalContentAlignment = HorizontalAlignment.Left };
                btn.Click += (s, e) => { result.Result = TaskDialogSimpleResult.Command; result.CommandButtonResult = index; win.Close(); };
                panel.Children.Add(btn);
            }
            if (options.CommonButtons == TaskDialogCommonButtons.Cancel)
            {
                var cancel = new Button { Content = "Abbrechen", IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(12, 3, 12, 3) };
                cancel.Click += (s, e) => win.Close();
                panel.Children.Add(cancel);
            }
            win.Content = panel;
            win.ShowDialog();
            return result;
        }
    }
}
