// Stand-ins for DevExpress's grid column and InvoiceOne's add-on database: the smallest classes
// that let their callers run.
namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }

        /// <summary>
        /// The value of the column in the focused row.
        /// </summary>
        public object Value { get; set; }
    }
}

namespace InvoiceOne.DI
{
    public class DBInvOne : Nampula.DI.DataBaseAdapter
    {
    }
}
