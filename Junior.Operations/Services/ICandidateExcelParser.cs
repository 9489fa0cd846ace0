namespace Junior.Operations.Services;

/// <summary>Reads a group registration workbook into candidate rows with their errors.</summary>
public interface ICandidateExcelParser
{
    ExcelParseResult Parse(Stream xlsx);
}
