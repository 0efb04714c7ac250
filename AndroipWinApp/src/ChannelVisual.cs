/*
 * Builds one channel row for the WinForms UI. createPanel copies a srvChannel's ID and name and
 * puts an on/off toggle and a selector radio button into a 130x28 panel. The toggle is a flat
 * button-style checkbox whose picture follows its Checked value, using the ON or OFF image.
 * setPttStart and setPttStop switch it to the transfer image and back. Callers attach their own
 * handlers through the set methods and must fill the image paths before any picture appears.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace AndroipWinApp
{
    class ChannelVisual
    {
        public Panel pnl = new Panel();
        public Label lbl = new Label();
        public CheckBox chkBoxOnline = new CheckBox();
        public RadioButton radio = new System.Windows.Forms.RadioButton();

        public int ChannelID = 0;
        public string ChannelName = "";
        /// <summary>
        /// These paths stay empty until the caller sets them. An empty or missing path fails
        /// File.Exists, so the toggle keeps whatever image it already has.
        /// </summary>
        public String PathTransferImage = "";
        public String PathOFFImage = "";
        public String PathONImage = "";

        /// <summary>
        /// Subscribing here, before any caller can use setCheckCheckedChanged, makes the image swap
        /// run ahead of the caller's handlers, since events fire in subscription order.
        /// </summary>
        public ChannelVisual() {
            chkBoxOnline.CheckedChanged += new EventHandler(chkBoxOnlineCheckedChanged);
        }

        public static ChannelVisual createPanel(srvChannel channel)
        {
            ChannelVisual c = new ChannelVisual();
            c.ChannelID = channel.ChannelID;
            c.ChannelName = channel.ChannelName;            
            
            
            c.pnl.Name = "pnl" + channel.ChannelID;
            c.pnl.Size = new System.Drawing.Size(130, 28);
            // Every control gets the channel ID in its Tag and as a name suffix, so one shared
            // handler can tell channels apart from its sender. For example, ID 7 gives pnl7 and
            // radio7.
            c.pnl.Tag = channel.ChannelID;

            c.lbl.Name = "lbl" + channel.ChannelID;
            c.lbl.Dock = System.Windows.Forms.DockStyle.Left;
            c.lbl.AutoSize = false;
            c.lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft; 
            c.lbl.Text = channel.ChannelName;
            c.lbl.Size = new System.Drawing.Size(50, 28);
            c.lbl.Tag = channel.ChannelID;

            c.chkBoxOnline.Name = "chkOnline" + channel.ChannelID;
            c.chkBoxOnline.AutoSize = false;
            c.chkBoxOnline.Appearance = System.Windows.Forms.Appearance.Button;
            c.chkBoxOnline.Dock = System.Windows.Forms.DockStyle.Right;
            c.chkBoxOnline.Size = new System.Drawing.Size(40, 28);
            c.chkBoxOnline.Tag = channel.ChannelID;
            c.chkBoxOnline.FlatAppearance.BorderSize = 0;
            c.chkBoxOnline.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            // With the checked back colour equal to the normal control colour, the flat button
            // looks the same in both states and only its image shows on or off.
            c.chkBoxOnline.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;


            c.radio.Name = "radio" + channel.ChannelID;
            c.radio.Text = channel.ChannelName;
            c.radio.AutoSize = false;
            c.radio.Dock = System.Windows.Forms.DockStyle.Left;
            c.radio.Size = new System.Drawing.Size(90, 28);
            c.radio.Tag = channel.ChannelID;
                       

            c.pnl.Controls.Add(c.chkBoxOnline);
            c.pnl.Controls.Add(c.radio);
            return c;
        }
        /// <summary>
        /// Handlers are added with +=, so calling a set method twice attaches the handler twice and
        /// it then runs twice per event.
        /// </summary>
        public void setRadioClicked(EventHandler e) {
            this.radio.Click += e;
        }
        public void setCheckClicked(EventHandler e) {
            this.chkBoxOnline.Click += e;
        }
        public void setCheckCheckedChanged(EventHandler e) {
            this.chkBoxOnline.CheckedChanged += e;
        }
        void chkBoxOnlineCheckedChanged(object sender, EventArgs e) {
            CheckBox c = (CheckBox)sender;
            if (c.Checked) {
                if(File.Exists(PathONImage))
                    c.Image = Image.FromFile(PathONImage);
            }
            else {
                if (File.Exists(PathOFFImage))
                    c.Image = Image.FromFile(PathOFFImage);
            }
        }

        /// <summary>
        /// Shows the transfer image while talking. setPttStop later restores the ON or OFF image
        /// from the current Checked value.
        /// </summary>
        public void setPttStart()
        {
            if (File.Exists(PathTransferImage))
                this.chkBoxOnline.Image = Image.FromFile(PathTransferImage);          
        }
        public void setPttStop()
        {
            if (this.chkBoxOnline.Checked)
            {
                if (File.Exists(PathONImage))
                    this.chkBoxOnline.Image = Image.FromFile(PathONImage);
            }
            else
            {
                if (File.Exists(PathOFFImage))
                    this.chkBoxOnline.Image = Image.FromFile(PathOFFImage);
            }
        }
       
    }

   
}
