/*
 * Declares a sealed class, Converter, that holds no state and has no members.
 */
using System;
using Teigha.Core;
namespace Teigha.Runtime
{
    public sealed class Converter
    {
    }
}
