/*
 * Return codes of the MsiGetProductInfo import; MoreData means the supplied buffer was too small.
 */
namespace Xceed.Installer.Common
{
  internal enum MsiGetProductInfoReturnValues : uint
  {
    Success = 0,
    InvalidParameter = 87,
    MoreData = 234,
    UnknownProduct = 1605,
    UnknownProperty = 1608,
    BadConfiguration = 1610,
  }
}
