// Stand-in for the uFileBrowser file dialog: the person fills in the folder (ending in a separator)
// and the file name; nothing is listed or drawn.
using UnityEngine;

namespace uFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public string AddressPath = "";
        public string FileName = "";
    }
}
