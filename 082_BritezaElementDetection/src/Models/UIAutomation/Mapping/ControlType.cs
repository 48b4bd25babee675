/*
 * Control type identifiers from 50000 to 50040, with Unknown as 0; the members are not listed in
 * numeric order. Conditions.Property casts a value straight to int to build a condition on
 * property 30003. Each number must therefore equal the native identifier exactly, and reordering
 * or renumbering members would change what searches match.
 */
namespace Briteza.ElementDetection.Models.UIAutomation.Mapping
{
    public enum ControlType
    {
        Unknown = 0,
        AppBar = 50040,
        Button = 50000,
        Calendar = 50001,
        CheckBox = 50002,
        ComboBox = 50003,
        Custom = 50025,
        DataGrid = 50028,
        DataItem = 50029,
        Document = 50030,
        Edit = 50004,
        Group = 50026,
        Header = 50034,
        HeaderItem = 50035,
        Hyperlink = 50005,
        Image = 50006,
        List = 50008,
        ListItem = 50007,
        MenuBar = 50010,
        Menu = 50009,
        MenuItem = 50011,
        Pane = 50033,
        ProgressBar = 50012,
        RadioButton = 50013,
        ScrollBar = 50014,
        SemanticZoom = 50039,
        Separator = 50038,
        Slider = 50015,
        Spinner = 50016,
        SplitButton = 50031,
        StatusBar = 50017,
        Tab = 50018,
        TabItem = 50019,
        Table = 50036,
        Text = 50020,
        Thumb = 50027,
        TitleBar = 50037,
        ToolBar = 50021,
        ToolTip = 50022,
        Tree = 50023,
        TreeItem = 50024,
        Window = 50032
    }
}
