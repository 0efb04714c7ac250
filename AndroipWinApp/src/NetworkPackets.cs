/*
 * Shared declarations: the message callback used by Player, a recording state enum, a
 * ChannelVisual callback, and the channel record that createPanel reads.
 */
using System;
using System.Net.Sockets;
using CalriNia;


namespace AndroipWinApp
{
    public delegate void MessageDelegate(String Command, String Message, object sender);   
    enum recordingState
    {
        recording,
        stopped,
        waiting
    }

    internal delegate void ChannelDelegate(ChannelVisual cv);

    class srvChannel
    {
        public int ChannelID = 0;
        public String ChannelName = "";
    }

}
