/*
 * Names three execution stages; Pending is zero, so an unset value reads as Pending.
 */
namespace Xceed.Installer.Common
{
  public enum ExecutionState
  {
    Pending,
    Executing,
    Completed,
  }
}
