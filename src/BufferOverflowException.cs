/*
 * Exception type that carries no message, having only a parameterless constructor.
 */
using System;

public class BufferOverflowException : Exception
{
    public BufferOverflowException()
    {

    }
}
