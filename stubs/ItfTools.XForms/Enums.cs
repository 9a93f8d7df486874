// Stand-in of the maker's ItfTools library: the kinds of log messages and dialogs.
namespace ItfTools
{
    public enum LogMessageType { Info, Error, Question }

    public enum MessageBoxButtons { OK, YesNo }

    public enum MessageBoxIcon { None, Information, Error, Question }

    public enum DialogResult { None, OK, Yes, No }
}
