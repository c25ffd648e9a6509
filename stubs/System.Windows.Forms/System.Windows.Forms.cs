namespace System.Windows.Forms
{
}
