/*
 * Two enums that classify label blocks and layout blocks, numbered implicitly from zero.
 */
namespace Selvania.Model
{
    public enum BlockOfLabelType
    {
        Text, Barcode
    }
    public enum BlockType
    {
        Paragraph, Table, TableRow, TableCell, Line
    }
}
