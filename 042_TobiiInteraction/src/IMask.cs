/*
 * Grid mask given by column and row counts and a raw byte array, with a checksum.
 */
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public interface IMask : IChecksummable
    {
        int ColumnCount { get; }
        int RowCount { get; }
        byte[] Data { get; }
    }
}
