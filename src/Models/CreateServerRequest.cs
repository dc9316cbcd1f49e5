/*
 * Request type that is just a string-keyed dictionary of arbitrary values.
 */
using System.Collections.Generic;

namespace DreadHunger.Models;

/// <summary>
/// Adds no members, so callers set and read entries as dictionary items.
/// </summary>
public class CreateServerRequest : Dictionary<string, object>
{
}
