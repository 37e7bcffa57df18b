// Stand-in for the outside viewer library edLib: the controls MainWindow.xaml places and the parts of
// them that the program reaches. They are plain WPF controls built in code.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace edLib
{
    public class TabCtrlControl : UserControl
    {
        public TabCtrlControl()
        {
            TabControlGrid.Children.Add(MainTabControl);
            Content = TabControlGrid;
        }

        public Grid TabControlGrid { get; } = new Grid();
        public eTabControl MainTabControl { get; } = new eTabControl();
    }

    public class eTabControl : TabControl
    {
        public event EventHandler<eTabItemEventArgs> TabItemAdded;

        /// <summary>
        /// Adds a tab for the scene and selects it.
        /// </summary>
        public void AddTabItem(string header, string iconPath, SceneMain scene)
        {
            eTabItem item = new eTabItem { Header = header, mSceneWindow = scene };
            Items.Add(item);
            SelectedItem = item;
            TabItemAdded?.Invoke(this, new eTabItemEventArgs());
        }
    }

    public class eTabItem : TabItem
    {
        public SceneMain mSceneWindow;
    }

    public class eTabItemEventArgs : EventArgs
    {
    }

    public class MagnifierControl : UserControl
    {
    }

    public class CircularProgressBar : UserControl
    {
        public double Percentage { get; set; }
    }

    /// <summary>
    /// The bottom toolbar. Its buttons show as DocumentProperties.BtbButtonsVisibility says.
    /// </summary>
    public class BottomToolBarControl : UserControl
    {
        readonly WrapPanel mButtons = new WrapPanel();

        public BottomToolBarControl()
        {
            mButtons.SetBinding(VisibilityProperty, "BtbButtonsVisibility");
            BottomBarGrid.Children.Add(mButtons);
            Content = BottomBarGrid;
        }

        public Grid BottomBarGrid { get; } = new Grid();
        public Components Components { get; } = new Components();
        public MarkupControl Markup { get; } = new MarkupControl();

        internal void AddButton(string name, RoutedEventHandler click)
        {
            Button button = new Button { Content = name };
            button.Click += click;
            mButtons.Children.Add(button);
        }

        internal void RemoveButtons()
        {
            mButtons.Children.Clear();
        }
    }

    public class Components
    {
        public enum ComponentsRender
        {
            COMPONENTS_DEFAULT_WIREFRAME
        }

        public int mRenderGroup;
        public ToggleButton TtHideShow { get; } = new ToggleButton();
        public ToggleButton TtIsolate { get; } = new ToggleButton();
        public ToggleButton TtTransSolid { get; } = new ToggleButton();
    }

    public class MarkupControl : UserControl
    {
        public MarkupViewModel MarkupVM { get; } = new MarkupViewModel();
    }

    public class MarkupViewModel
    {
        public MarkupService MarkupSVC { get; } = new MarkupService();
    }

    /// <summary>
    /// A reply to the selected comment is typed in edit mode; a click elsewhere leaves it.
    /// </summary>
    public class MarkupService
    {
        public bool InEditMode { get; private set; }

        public void ReplyToSelectedComment()
        {
            InEditMode = true;
        }

        public void ExitEditMode()
        {
            InEditMode = false;
        }
    }
}

namespace edLib.Views
{
    /// <summary>
    /// The heads-up display: a toggle button each for the view operators and render modes.
    /// </summary>
    public class HudControl : UserControl
    {
        public HudControl()
        {
            foreach (ToggleButton button in new[] { TPointerReset, TPan, TRotate, TZoomInOut, TZoomWindow,
                TShaded, TShadedwEdges, THiddenLinesRemoved, THiddenLine, THiddenLinesVisible })
            {
                HUDStackPanel.Children.Add(button);
            }
            Content = HUDStackPanel;
        }

        public StackPanel HUDStackPanel { get; } = new StackPanel { Orientation = Orientation.Horizontal };
        public ToggleButton TPointerReset { get; } = new ToggleButton { Content = nameof(TPointerReset) };
        public ToggleButton TPan { get; } = new ToggleButton { Content = nameof(TPan) };
        public ToggleButton TRotate { get; } = new ToggleButton { Content = nameof(TRotate) };
        public ToggleButton TZoomInOut { get; } = new ToggleButton { Content = nameof(TZoomInOut) };
        public ToggleButton TZoomWindow { get; } = new ToggleButton { Content = nameof(TZoomWindow) };
        public ToggleButton TShaded { get; } = new ToggleButton { Content = nameof(TShaded) };
        public ToggleButton TShadedwEdges { get; } = new ToggleButton { Content = nameof(TShadedwEdges) };
        public ToggleButton THiddenLinesRemoved { get; } = new ToggleButton { Content = nameof(THiddenLinesRemoved) };
        public ToggleButton THiddenLine { get; } = new ToggleButton { Content = nameof(THiddenLine) };
        public ToggleButton THiddenLinesVisible { get; } = new ToggleButton { Content = nameof(THiddenLinesVisible) };

        public void OnViewUpdated(object sender, EventArgs e)
        {
        }
    }
}
