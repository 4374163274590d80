namespace GDownloader
{
    partial class AutoUpdate
    {

    }
}
