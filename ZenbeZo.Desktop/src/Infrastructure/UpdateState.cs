/*
 * Seven update states; the default value, zero, is NotInstalled.
 */
namespace ZenbeZo.Desktop.Infrastructure;

public enum UpdateState { NotInstalled, Idle, Checking, Downloading, Ready, UpToDate, Offline }
