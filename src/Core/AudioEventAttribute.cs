using System;

// Marks a string field that holds the name of a Wwise event (the scene sets it; the start fills it).
[AttributeUsage(AttributeTargets.Field)]
public class AudioEventAttribute : Attribute
{
}
