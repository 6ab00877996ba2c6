namespace R3X_1_0_0.util
{
    public class PDFWriter
    {
        public void write(string filename)
        {

        }
    }
}
