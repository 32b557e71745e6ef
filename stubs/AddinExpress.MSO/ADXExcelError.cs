// Stand-in for Add-in Express's ADXExcelError (Excel error values a worksheet function returns):
// only the values 136_MimebexPOADXXLL names, numbered as Excel's C API numbers its xlerr codes.
namespace AddinExpress.MSO
{
    public enum ADXExcelError
    {
        xlerrNull = 0,
        xlerrDiv0 = 7,
        xlerrValue = 15
    }
}
