namespace GDownloader
{
    partial class Initializer
    {
    }
}
