using System.Text;
using System.Web;

namespace ClsUtils
{
    public class Utils
    {
        // Sends the html to the browser as an Excel download named fileName and ends the response.
        public void exportToExcel(string html, string fileName)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.ContentEncoding = Encoding.UTF8;
            response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
            response.Write(html);
            response.End();
        }
    }
}
