/*
 * Plays incoming voice. putByteDecode appends encoded bytes to memTemp, and a background Decode
 * thread drains them in 42-byte Speex narrowband frames into a BufferedWaveProvider as 8 kHz
 * 16-bit mono samples. When more than PlayBufferLen bytes are buffered and playing is false, start
 * creates or resumes a WaveOut reading that buffer. A watchdog thread clears playing and reports
 * "Player","stoped" once the buffer stays empty or non-empty too long. memTemp is the only object
 * both sides lock; playing, Decoding and calis are plain flags shared across threads.
 */
using System;
using System.Text;
using CalriNia;
using System.IO;
using NAudio.Wave;
using System.Threading;
using NSpeex;


namespace AndroipWinApp
{
    class Player
    {
        MessageDelegate msg_event = null;
        WaveFileWriter writer;

        public WaveOut PcmPlayer = null;
        public MemoryStream memDecoded = null;
        public MemoryStream memTemp = null;
        RawSourceWaveStream rawSource = null;

        public BufferedWaveProvider bufferdprovider = null;
        /// <summary>
        /// This is the start threshold in bytes. This format runs at 16,000 bytes/s, so 4400 bytes
        /// is 275 ms. Each decoded frame adds 640 bytes, so the seventh frame (4480) crosses the
        /// threshold.
        /// </summary>
        public long PlayBufferLen = 4400;
        public WaveFormat waveFormat = new WaveFormat(8000, 16, 1);
        SpeexDecoder decoder = new SpeexDecoder(NSpeex.BandMode.Narrow, true);
       
      

        public bool PTTReceiving = false;

        Thread PttReciveStoperThread = null;
        Thread DecodeThread = null;
        public bool playing=false;
        public bool stoped = false;
        public bool Decoding = false;
        public object Parent = null;
        

        public Player(object parent)
        {
            Parent = parent;

            memDecoded = new MemoryStream();           
            rawSource = new RawSourceWaveStream(memDecoded, waveFormat);                    

            bufferdprovider = new BufferedWaveProvider(waveFormat);
            // 960,000 bytes holds 60 s of this format. Decode clears the buffer when it gets
            // within 2500 bytes of full.
            bufferdprovider.BufferLength = 960000;

            memTemp = new MemoryStream();
        }

        public void SetMessageEvent(MessageDelegate msgevnt)
        {
            this.msg_event = msgevnt;
        }

        /// <summary>
        /// Stops decoding and playback first, then releases the streams and the player. The decode
        /// thread only sees Decoding false at its next check, so Dispose sleeps 200 ms once without
        /// joining it.
        /// </summary>
        public void Dispose()
        {
            stopDecode();           
            playerStop();

            if (memDecoded != null)
            {
                memDecoded.Dispose();
                memDecoded = null;
            }

            if (rawSource != null)
            {
                rawSource.Close();
                rawSource.Dispose();
                rawSource = null;
            }

            if (writer != null)
            {
                writer.Close();
                writer.Dispose();
                writer = null;
            }

            if (waveFormat != null)
                waveFormat = null;
            if (decoder != null)
                decoder = null;

            if (bufferdprovider != null)
            {
                bufferdprovider = null;
            }

            if (PcmPlayer != null) {
                PcmPlayer.Stop();
                PcmPlayer.Dispose();
                PcmPlayer = null;
            }            

            if (DecodeThread != null) {
                if (DecodeThread.IsAlive)
                    Thread.Sleep(200);
                DecodeThread = null;
            }
           
        }


        public void start()
        {            
            try
            {
                if (PcmPlayer == null)
                {
                     // FunctionCallback uses a callback function instead of a window handle, which
                     // suits start being called from the Decode thread.
                     PcmPlayer = new WaveOut(WaveCallbackInfo.FunctionCallback());
                    if (msg_event != null)
                        msg_event("msg", "Player Created", Parent);
                         PcmPlayer.Init(bufferdprovider);

                    PcmPlayer.PlaybackStopped += new EventHandler<StoppedEventArgs>(playbackStop);
                    memDecoded.Position = 0;

                }
                stoped = false;
                // Play runs only when the WaveOut is stopped, so repeated start calls during
                // playback just set the flags. Any exception is swallowed, and playing then stays
                // unchanged.
                if (PcmPlayer.PlaybackState == PlaybackState.Stopped)
                    PcmPlayer.Play();

                 playing = true;
            }
           
            catch
            {
            }
        }
        public void playbackStop(object sender, EventArgs e) { 
            stoped = true;
        }
        /// <summary>
        /// Acts only while playing is true. It disposes the WaveOut and nulls it so the next start
        /// builds a new one, then empties the sample buffer and rewinds memTemp. If the watchdog
        /// already cleared playing, the existing WaveOut is kept and later reused.
        /// </summary>
        void stop()
        {
            if (msg_event != null)
                msg_event("Player","stoped", Parent);

            if (PcmPlayer != null)
                if (playing)
                {
                    playing = false;
                    try
                    {
                        PcmPlayer.Dispose();
                        PcmPlayer = null;
                        bufferdprovider.ClearBuffer();
                        lock (memTemp)
                            memTemp.Position = 0;

                       
                    }
                    catch (Exception ex)
                    {
                        CalriNia.Mavi.Tool.ExceptionLogger("Player.cs stop():" + ex.Message);
                    }

                    if (msg_event != null)
                        msg_event("msg", "Player SToped/Playing=false", Parent);
                    
                }

        }
        /// <summary>
        /// Replaces in place each byte below 50 or above 205 with 125 and returns the same array.
        /// </summary>
        byte[] noiseCancel(byte[] buffer) {
            for (int i = 0; i < buffer.Length; i++) {
                if (buffer[i] < 50 || buffer[i] > 205)
                    buffer[i] = 125;
            }
            return buffer;
        }

        /// <summary>
        /// Null input is ignored. The decode thread and the watchdog each start only if not already
        /// running, so this can be called for every received packet.
        /// </summary>
        public void putByteDecode(byte[] bytes)
        {
            if (bytes == null)
                return;

            lock (memTemp)
            {
                memTemp.Write(bytes, 0, bytes.Length);
            }


            DecodeThreadStart();

            pttReciveStoper();
        }

        public void DecodeThreadStart() {
            if (DecodeThread == null || !DecodeThread.IsAlive) {
                DecodeThread = new Thread(Decode);
                DecodeThread.Name = "DecodeThread";
                DecodeThread.Start();
            }
        }
        public void stopDecode() {
            Decoding = false;
        }
        private void Decode() {
            Decoding = true;
            if (msg_event != null) 
                msg_event("msg", "Decoder Started",Parent);
            long timerTick = MTools.getMilis();
            while (Decoding) {
                int inc = 0;
                byte[] indata;
                // Takes all queued bytes at once and empties memTemp under the lock, so bytes
                // written by putByteDecode meanwhile go to the next pass.
                lock (memTemp)
                {
                    indata = memTemp.ToArray();
                    memTemp.Position = 0;
                    memTemp.SetLength(0);
                }
                if (indata == null) {
                    break;
                }
                while (inc < indata.Length)
                {
                    // Each inner pass consumes one 42-byte frame and yields 320 samples, which is
                    // 640 bytes or 40 ms of audio.
                    byte[] encodedFrame = new byte[42];
                    short[] decodedSamples = new short[320];
                    byte[] decodedBytes = new byte[decodedSamples.Length * 2];

                    Buffer.BlockCopy(indata, inc, encodedFrame, 0, encodedFrame.Length);
                    inc += encodedFrame.Length;

                    decoder.Decode(encodedFrame, 0, encodedFrame.Length, decodedSamples, 0, false);
                    Buffer.BlockCopy(decodedSamples, 0, decodedBytes, 0, decodedBytes.Length);

                    // Once 957,500 bytes or more are buffered, the whole buffer is dropped and
                    // refilled starting from this frame.
                    if (bufferdprovider.BufferedBytes >= bufferdprovider.BufferLength - 2500)
                        bufferdprovider.ClearBuffer();

                    bufferdprovider.AddSamples(decodedBytes, 0, decodedBytes.Length);


                    // timerTick marks the last decoded frame. With no frames for more than 4000 ms
                    // the outer loop ends; otherwise the thread polls every 50 ms.
                    timerTick = MTools.getMilis();
                    if (!Decoding)
                    {
                        break;
                    }
                }
               
                if (bufferdprovider.BufferedBytes > PlayBufferLen && !playing)
                {
                    if (msg_event != null)                        
                        msg_event("msg", "Player Started/Playing=true/Buffered=" + bufferdprovider.BufferedBytes, Parent);                    
                       start();
                }
                if (MTools.getMilis() - timerTick > 4000) {
                    Decoding = false;
                }
                else
                    Thread.Sleep(50);
            }

            // Tells the owner the thread has ended. A later putByteDecode starts a new one.
            if (msg_event != null) {
                msg_event("Decoder", "stoped", Parent);
                msg_event("msg", "Decoder Stoped",Parent);
            }
        }
        /// <summary>
        /// Bypasses the decoder: raw PCM in waveFormat goes straight into the buffer, with the same
        /// start threshold as decoded audio.
        /// </summary>
        public void putPcmBytes(byte[] bytes, int ofset, int len)
        {            
            bufferdprovider.AddSamples(bytes, ofset, len);
            if (bufferdprovider.BufferedBytes > PlayBufferLen && !playing)
            {
                if (msg_event != null)                    
                    msg_event("msg", "putPcmBytes=" + bufferdprovider.BufferedBytes, Parent);
                start();
            }
        }

        public void playerStop() {
            // Clearing calis ends the watchdog loop within one 100 ms pass. stop runs only if a
            // WaveOut exists.
            calis = false;
            if (PcmPlayer != null)
                stop();
        }

        public void pttReciveStoper() {
            if (PttReciveStoperThread == null || !PttReciveStoperThread.IsAlive)
            {
                PttReciveStoperThread = new Thread(pttReciveStoperTh);
                PttReciveStoperThread.Name = "PttReciveStoperThread";
                PttReciveStoperThread.Start();
            }
        }
        bool calis = true;
        /// <summary>
        /// Polls every 100 ms. timeBuffer is the last time the buffer held data and
        /// totalBuffereFalseTimer the last time it was empty. Playing is cleared and a stop
        /// reported after more than 500 ms empty. It is also cleared after more than 10 s non-empty
        /// with the count unchanged between the two reads of one pass. The WaveOut itself is not
        /// disposed here.
        /// </summary>
        public void pttReciveStoperTh() { 
            try {
                calis = true;
                long timeBuffer = MTools.getMilis();
                long totalBuffereFalseTimer = MTools.getMilis();
                int prevBufferLen = 0;
                if (msg_event != null) msg_event("msg", "pttReciveStoperTh Started", Parent);
                while (calis) {
                    if (bufferdprovider.BufferedBytes != 0)
                    {
                        timeBuffer = MTools.getMilis();
                        prevBufferLen = bufferdprovider.BufferedBytes;
                    }
                    else
                        totalBuffereFalseTimer = MTools.getMilis();

                    if (MTools.getMilis() - timeBuffer > 500) {
                        playing = false;
                        if (msg_event != null)
                            msg_event("Player", "stoped", Parent);
                        calis = false;
                    }

                    if (prevBufferLen == bufferdprovider.BufferedBytes && MTools.getMilis() - totalBuffereFalseTimer > 10000)
                    {
                        playing = false;
                        if (msg_event != null)
                            msg_event("Player", "stoped", Parent);
                        calis = false;
                    }
                    Thread.Sleep(100);
                }
                if (msg_event != null) msg_event("Stoped", "pttReciveStoperTh STOPED", Parent);
            }           
            catch (Exception) { 
            
            }
           
            // Nulling the field lets pttReciveStoper start a fresh watchdog. Exceptions are
            // swallowed, so this line is always reached.
            PttReciveStoperThread = null;

        }
    }
}
