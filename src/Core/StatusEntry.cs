/*
 * One finding of the status report: a title and its detail. Being a record, two entries with the
 * same text are equal, which is how ConflictReport keeps a repeated log line out of its list.
 */
namespace IxviBex.Core;

/// A problem as the Status tab and the log file show it.
internal sealed record StatusEntry(string Title, string Detail);
