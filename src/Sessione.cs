/*
 * Declares a RefreshEventHandler delegate, taking only a source object, globally and in
 * FireGenius.
 */
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO.Ports;

internal delegate void RefreshEventHandler(object source);

namespace FireGenius
{
    public delegate void RefreshEventHandler(object source);          
}
