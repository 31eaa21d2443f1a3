namespace UiPath.Common
{
    internal interface ILogger
    {
        void Error(string msg);
        void Info(string msg);
        void Warning(string msg);
    }
}
