/*
 * Lists the outcomes of an application data update, with Init first.
 */
namespace Evbevan.Applications
{
    public enum ApplicationDataUpdateState
    {
        Init,
        NoApplication,
        Success,
        Error
    }
}
