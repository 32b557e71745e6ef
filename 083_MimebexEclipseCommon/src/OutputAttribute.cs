/*
 * Marker attribute; EclipseFiles gathers marked properties into its output-extension pattern.
 */
using System;

namespace Mimebex.Eclipse.Common;

public class OutputAttribute : Attribute;
