/*
 * Pairs a list item id with a status string. The two-argument constructor sets both, while the
 * parameterless one leaves the id at zero and the status null.
 */
using Belvovan.Datalayer;
namespace galsaRio.Logic
{
    public class ListItemArchiveData
    {
        private int _Id;
        private string _status;

        public ListItemArchiveData() { }
        public ListItemArchiveData(int id, string status)
        {
            _Id = id;
            _status = status;
        }
        public int ListItemId
        {
            get { return _Id; }
            set { _Id = value; }
        }
        public string Status  
        {
            get { return _status; }
            set { _status = value; }
        }
    }

 }
