/*
 * Checks that the native entry and node vectors grow and move elements in, through Module1.
 */
using Xunit;

public unsafe class VectorTests
{
    [Fact]
    public void AddEntryGrowsAndMovesThePairIn()
    {
        // A vector is a 12-byte block whose first field points to its elements.
        var entries = (std.EntryVector*)Module1.@new(12u);
        Module1.InitEntryVector(entries);
        var pair = (int*)Module1.@new(8u);
        for (int i = 1; i <= 5; i++)
        {
            pair[0] = i;
            pair[1] = 0;
            // AddEntry moves the pair in and zeroes its first field, so one buffer can be reused;
            // five adds make the vector grow.
            Module1.AddEntry(entries, (std.EntryNode*)pair);
            Assert.Equal(0, pair[0]);
        }

        Assert.Equal(5u, Module1.GetEntryCount(entries));
        for (uint i = 0; i < 5; i++)
        {
            Assert.Equal((int)i + 1, *(int*)Module1.GetEntryAt(entries, i));
        }
        Module1.TidyEntryVector(entries);
        Assert.Equal(0u, Module1.GetEntryCount(entries));
    }

    [Fact]
    public void AddNodeReadsAnElementOfItsOwnStorageAfterGrowing()
    {
        var nodes = (std.NodeVector*)Module1.@new(12u);
        Module1.InitNodeVector(nodes);
        var pair = (int*)Module1.@new(8u);
        pair[0] = 11;
        pair[1] = 0;
        Module1.AddNode(nodes, (std.NativeResult*)pair);

        // The vector is full, so adding its own first element grows it first.
        Module1.AddNode(nodes, (std.NativeResult*)*(int*)nodes);

        Assert.Equal(2u, Module1.GetNodeVectorCount(nodes));
        // The moved-from first element reads 0, and the new second element holds 11.
        Assert.Equal(0, *(int*)*(int*)nodes);
        Assert.Equal(11, *(int*)(*(int*)nodes + 8));
    }
}
