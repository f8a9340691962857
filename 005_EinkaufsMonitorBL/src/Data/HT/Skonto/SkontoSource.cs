/*
 * Records where Skonto data came from: structured fields, a KositTag, or free text that was either
 * read or inferred.
 */
namespace EinkaufsMonitorBL.Data.HT.Skonto;

internal enum SkontoSource
{
	Structured,
	KositTag,
	FreeText,
	FreeTextInferred
}
