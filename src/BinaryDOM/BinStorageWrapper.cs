/*
 * Wraps an existing BinStorage via the base constructor; its Dispose(bool) override releases
 * nothing.
 */
namespace Gartalia.BinaryDOM
{
  /// <summary>Bin Storage Wrapper</summary>
  internal class BinStorageWrapper : BinStorage
  {
    public BinStorageWrapper(BinStorage storage) : base(storage) { }
    protected override void Dispose(bool isDisposing) { }
  }
}
