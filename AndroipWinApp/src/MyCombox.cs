using System.Windows.Forms;

namespace AndroipWinApp
{
}
