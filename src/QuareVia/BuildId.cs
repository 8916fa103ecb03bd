/*
 * Keeps the build version string as a compile-time constant.
 */
namespace QuareVia {
public static class BuildId {
  public const string VERSION = "4.1.0";
}
}
