/*
 * Return codes of the MsiEnumRelatedProducts import; NoMoreItems ends the enumeration.
 */
namespace Xceed.Installer.Common
{
  internal enum MsiEnumRelatedProductsReturnValues : uint
  {
    Success = 0,
    NotEnoughMemory = 8,
    InvalidParameter = 87,
    NoMoreItems = 259,
    BadConfiguration = 1610,
  }
}
