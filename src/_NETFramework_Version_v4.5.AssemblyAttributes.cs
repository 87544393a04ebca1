#pragma warning disable 1591
