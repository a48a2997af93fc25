// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): only the application
// type that AddinModule.ExcelApp casts the host application to.
namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
    }
}
