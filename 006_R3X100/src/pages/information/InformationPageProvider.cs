namespace R3X_1_0_0.pages.information
{
    public class InformationPageProvider : ToolbarPageProvider
    {
        public InformationPageProvider(R3XFrame frame) : base("PAGE_INFO", "toolbar_info", () => new InformationEasy(frame)) { }
    }
}
