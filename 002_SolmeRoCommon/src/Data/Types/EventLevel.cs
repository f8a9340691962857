/*
 * Holds the three severity level strings as constants, so callers compare against a single
 * spelling.
 */
namespace SolmeRo.Common.Data.Types;

public static class EventLevel
{
    public const string ERROR = "ERROR";
    public const string INFO = "INFO";
    public const string DEBUG = "DEBUG";
}
