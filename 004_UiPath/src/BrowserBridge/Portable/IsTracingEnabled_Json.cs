/*
 * Immutable positional record pairing two integer values, isTraceEnabled and
 * enableLoggingForFileOutput.
 */
using System.Text.Json.Serialization;

namespace UiPath.BrowserBridge.Portable;

internal record IsTracingEnabled_Json(int isTraceEnabled, int enableLoggingForFileOutput);
