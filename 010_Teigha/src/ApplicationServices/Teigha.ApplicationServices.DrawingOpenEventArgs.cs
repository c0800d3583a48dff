/*
 * Pairs a file name with its Database object. Internal code sets both once, and handlers read them
 * without being able to change them.
 */
using System;
using Teigha.DatabaseServices;

namespace Teigha.ApplicationServices;

public sealed class DrawingOpenEventArgs : EventArgs
{
    private string m_filename;

    private Database m_database;

    public Database Database => m_database;

    public string FileName => m_filename;

    internal DrawingOpenEventArgs(string filename, Database database)
    {
        m_filename = filename;
        m_database = database;
    }
}
