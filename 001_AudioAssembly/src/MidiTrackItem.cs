/*
 * An ecology item with five 0–127 bars for volume, pan, modulation, reverb and pitch bend. Each
 * bar also has an input socket. When a socket delivers data or the user moves a bar, the item
 * sends the matching MIDI controller or pitch-wheel message on the channel of the assigned track.
 * Setting Track subscribes to that track's patch changes, which keep the label text current. ToXML
 * and FromXML save and restore only the track number, on top of the base item's state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;
using CambienceEcology.Controls;
using AudioAssembly.Controls;
using Toub.Sound.Midi;

namespace AudioAssembly
{
	public class MidiTrackItem : CambienceEcology.EcologyItem
	{
		private MagnitudeBar mbVolume;
		private MagnitudeBar mbPan;
		private MagnitudeBar mbModulation;
		private MagnitudeBar mbPitchBend;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox txtTrack;
		private MagnitudeBar mbReverb;
		/// <summary>
		/// The track whose channel receives every message. While this is null the bars still move
		/// but nothing is sent.
		/// </summary>
		private MidiTrackInfo track = null;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Sockets are added in the order volume, pan, modulation, reverb, pitch bend, and that
		/// order is the index switched on in Socket_NotifyUpdate. Each socket is centred on its bar
		/// for a 15-pixel height: volume sits at 61 + (24-15)/2 = 65, using integer division.
		/// </summary>
		public MidiTrackItem()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Set Icon image 
			this.Icon = Image.FromStream( this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.music_small.gif" ) );

			// Add Control for volume
			AddSocket( new ItemSocket(), mbVolume.Top +
				(mbVolume.Height - 15)/2, null );

			// Add Control for pan
			AddSocket( new ItemSocket(), mbPan.Top +
				(mbPan.Height - 15)/2, null );

			// Add Control for modulation
			AddSocket( new ItemSocket(), mbModulation.Top +
				(mbModulation.Height - 15)/2, null );

			// Add Control for reverb
			AddSocket( new ItemSocket(), mbReverb.Top +
				(mbReverb.Height - 15)/2, null );

			// Add Control for pitch bend
			AddSocket( new ItemSocket(), mbPitchBend.Top +
				(mbPitchBend.Height - 15)/2, null );
		}

		/// <summary>
		/// Clean up resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mbVolume = new CambienceEcology.Controls.MagnitudeBar();
			this.mbPan = new CambienceEcology.Controls.MagnitudeBar();
			this.mbModulation = new CambienceEcology.Controls.MagnitudeBar();
			this.mbReverb = new CambienceEcology.Controls.MagnitudeBar();
			this.mbPitchBend = new CambienceEcology.Controls.MagnitudeBar();
			this.panel1 = new System.Windows.Forms.Panel();
			this.txtTrack = new System.Windows.Forms.TextBox();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(144, 24);
			this.lblCaption.Text = "Midi Track";
			this.toolTip.SetToolTip(this.lblCaption, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pbIcon
			// 
			this.pbIcon.Name = "pbIcon";
			this.toolTip.SetToolTip(this.pbIcon, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pnlTitlebar
			// 
			this.pnlTitlebar.Name = "pnlTitlebar";
			this.pnlTitlebar.Size = new System.Drawing.Size(166, 24);
			this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.panel1);
			this.pnlMain.Controls.Add(this.mbPitchBend);
			this.pnlMain.Controls.Add(this.mbReverb);
			this.pnlMain.Controls.Add(this.mbModulation);
			this.pnlMain.Controls.Add(this.mbPan);
			this.pnlMain.Controls.Add(this.mbVolume);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(168, 192);
			this.pnlMain.Controls.SetChildIndex( this.pnlTitlebar, 0 );
			this.pnlMain.Controls.SetChildIndex( this.mbVolume, 0 );
			this.pnlMain.Controls.SetChildIndex( this.mbPan, 0 );
			this.pnlMain.Controls.SetChildIndex( this.mbModulation, 0 );
			this.pnlMain.Controls.SetChildIndex( this.mbReverb, 0 );
			this.pnlMain.Controls.SetChildIndex( this.mbPitchBend, 0 );
			this.pnlMain.Controls.SetChildIndex( this.panel1, 0 );
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(149, 4);
			this.btnClose.Name = "btnClose";
			this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
			// 
			// btnHide
			// 
			this.btnHide.Location = new System.Drawing.Point(133, 4);
			this.btnHide.Name = "btnHide";
			this.toolTip.SetToolTip(this.btnHide, "Minimize Button - Click here to minimize this item.");
			// 
			// mbVolume
			// 
			this.mbVolume.AllowClick = true;
			this.mbVolume.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbVolume.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbVolume.BarForeColor = System.Drawing.Color.Lime;
			this.mbVolume.Caption = "Volume";
			this.mbVolume.CenterIndicator = false;
			this.mbVolume.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbVolume.DecimalSnap = 0;
			this.mbVolume.Default = 100;
			this.mbVolume.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbVolume.HilightBackBar = false;
			this.mbVolume.HilightCenterIndicator = true;
			this.mbVolume.HilightForeBar = true;
			this.mbVolume.Location = new System.Drawing.Point(8, 61);
			this.mbVolume.Maximum = 127;
			this.mbVolume.Minimum = 0;
			this.mbVolume.Name = "mbVolume";
			this.mbVolume.Origin = 0;
			this.mbVolume.Size = new System.Drawing.Size(152, 24);
			this.mbVolume.TabIndex = 14;
			this.toolTip.SetToolTip(this.mbVolume, "Over all volume for this track.");
			this.mbVolume.Value = 100;
			this.mbVolume.ValueChanged += new System.EventHandler(this.mbVolume_ValueChanged);
			// 
			// mbPan
			// 
			this.mbPan.AllowClick = true;
			this.mbPan.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbPan.BarBackColor = System.Drawing.Color.Red;
			this.mbPan.BarForeColor = System.Drawing.Color.Blue;
			this.mbPan.Caption = "Left/Right Pan";
			this.mbPan.CenterIndicator = true;
			this.mbPan.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbPan.DecimalSnap = 0;
			this.mbPan.Default = 64;
			this.mbPan.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbPan.HilightBackBar = true;
			this.mbPan.HilightCenterIndicator = true;
			this.mbPan.HilightForeBar = true;
			this.mbPan.Location = new System.Drawing.Point(8, 85);
			this.mbPan.Maximum = 127;
			this.mbPan.Minimum = 0;
			this.mbPan.Name = "mbPan";
			this.mbPan.Origin = 0;
			this.mbPan.Size = new System.Drawing.Size(152, 24);
			this.mbPan.TabIndex = 16;
			this.toolTip.SetToolTip(this.mbPan, "Left/Right pan for this track.");
			this.mbPan.Value = 64;
			this.mbPan.ValueChanged += new System.EventHandler(this.mbPan_ValueChanged);
			// 
			// mbModulation
			// 
			this.mbModulation.AllowClick = true;
			this.mbModulation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbModulation.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbModulation.BarForeColor = System.Drawing.Color.Magenta;
			this.mbModulation.Caption = "Modulation";
			this.mbModulation.CenterIndicator = false;
			this.mbModulation.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbModulation.DecimalSnap = 0;
			this.mbModulation.Default = 0;
			this.mbModulation.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbModulation.HilightBackBar = false;
			this.mbModulation.HilightCenterIndicator = true;
			this.mbModulation.HilightForeBar = true;
			this.mbModulation.Location = new System.Drawing.Point(8, 109);
			this.mbModulation.Maximum = 127;
			this.mbModulation.Minimum = 0;
			this.mbModulation.Name = "mbModulation";
			this.mbModulation.Origin = 0;
			this.mbModulation.Size = new System.Drawing.Size(152, 24);
			this.mbModulation.TabIndex = 17;
			this.toolTip.SetToolTip(this.mbModulation, "Modulation for this track.");
			this.mbModulation.Value = 0;
			this.mbModulation.ValueChanged += new System.EventHandler(this.mbModulation_ValueChanged);
			// 
			// mbReverb
			// 
			this.mbReverb.AllowClick = true;
			this.mbReverb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbReverb.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbReverb.BarForeColor = System.Drawing.Color.Aqua;
			this.mbReverb.Caption = "Reverberation";
			this.mbReverb.CenterIndicator = false;
			this.mbReverb.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbReverb.DecimalSnap = 0;
			this.mbReverb.Default = 0;
			this.mbReverb.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbReverb.HilightBackBar = false;
			this.mbReverb.HilightCenterIndicator = true;
			this.mbReverb.HilightForeBar = true;
			this.mbReverb.Location = new System.Drawing.Point(8, 133);
			this.mbReverb.Maximum = 127;
			this.mbReverb.Minimum = 0;
			this.mbReverb.Name = "mbReverb";
			this.mbReverb.Origin = 0;
			this.mbReverb.Size = new System.Drawing.Size(152, 24);
			this.mbReverb.TabIndex = 18;
			this.toolTip.SetToolTip(this.mbReverb, "Reverberation for this track.");
			this.mbReverb.Value = 0;
			this.mbReverb.ValueChanged += new System.EventHandler(this.mbReverb_ValueChanged);
			// 
			// mbPitchBend
			// 
			this.mbPitchBend.AllowClick = true;
			this.mbPitchBend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbPitchBend.BarBackColor = System.Drawing.Color.Yellow;
			this.mbPitchBend.BarForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(0)));
			this.mbPitchBend.Caption = "Pitch Bend";
			this.mbPitchBend.CenterIndicator = true;
			this.mbPitchBend.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbPitchBend.DecimalSnap = 0;
			this.mbPitchBend.Default = 64;
			this.mbPitchBend.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbPitchBend.HilightBackBar = true;
			this.mbPitchBend.HilightCenterIndicator = true;
			this.mbPitchBend.HilightForeBar = true;
			this.mbPitchBend.Location = new System.Drawing.Point(8, 157);
			this.mbPitchBend.Maximum = 127;
			this.mbPitchBend.Minimum = 0;
			this.mbPitchBend.Name = "mbPitchBend";
			this.mbPitchBend.Origin = 0;
			this.mbPitchBend.Size = new System.Drawing.Size(152, 24);
			this.mbPitchBend.TabIndex = 19;
			this.toolTip.SetToolTip(this.mbPitchBend, "Over all pitch bend of this track.");
			this.mbPitchBend.Value = 64;
			this.mbPitchBend.ValueChanged += new System.EventHandler(this.mbPitchBend_ValueChanged);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.panel1.Controls.Add(this.txtTrack);
			this.panel1.Location = new System.Drawing.Point(0, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(168, 29);
			this.panel1.TabIndex = 20;
			// 
			// txtTrack
			// 
			this.txtTrack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtTrack.BackColor = System.Drawing.SystemColors.ControlLight;
			this.txtTrack.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtTrack.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtTrack.Location = new System.Drawing.Point(8, 7);
			this.txtTrack.Multiline = true;
			this.txtTrack.Name = "txtTrack";
			this.txtTrack.ReadOnly = true;
			this.txtTrack.Size = new System.Drawing.Size(152, 14);
			this.txtTrack.TabIndex = 23;
			this.txtTrack.Text = "(no track)";
			this.toolTip.SetToolTip(this.txtTrack, "The track number and instrument patch for this item.");
			// 
			// MidiTrackItem
			// 
			this.Caption = "Midi Track";
			this.Name = "MidiTrackItem";
			this.Size = new System.Drawing.Size(168, 192);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public MidiTrackInfo Track
		{
			get { return track; }
			// The old track is unsubscribed before being replaced, so a discarded track no longer
			// updates this label. Assigning null leaves the text as "(no track)".
			set
			{
				if( track != null )
				{
					txtTrack.Text = "(no track)";
					track.PatchChange -= new EventHandler(track_PatchChange);
				}

				track = value;

				if( track != null )
				{
					txtTrack.Text = track.ToString();
					track.PatchChange += new EventHandler(track_PatchChange);
				}
			}
		}
		/// <summary>
		/// scale data input has been recieved
		/// </summary>		
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			// Each case rescales the incoming value to the bar's 0–127 range and sends it on
			// channel track.Number-1, so track 1 uses channel 0. The controller numbers 7, 10, 1
			// and 91 are the standard MIDI volume, pan, modulation and reverb controllers.
			switch( index )
			{
				case 0:	// Volume
					mbVolume.Value = newdata.Rescale( mbVolume.Minimum, mbVolume.Maximum );

					if( track != null )
					{
						MidiPlayer.Play( new Controller(0,(byte)(track.Number-1),7/*volume*/,(byte)mbVolume.Value ) );
					}
					break;
				case 1:	// Pan
					mbPan.Value = newdata.Rescale( mbPan.Minimum, mbPan.Maximum );

					if( track != null )
					{
						MidiPlayer.Play( new Controller(0,(byte)(track.Number-1),10/*pan*/,(byte)mbPan.Value ) );
					}
					break;
				case 2:	// Modulation
					mbModulation.Value = newdata.Rescale( mbModulation.Minimum, mbModulation.Maximum );

					if( track != null )
					{
						MidiPlayer.Play( new Controller(0,(byte)(track.Number-1),1/*modulation*/,(byte)mbModulation.Value ) );
					}
					break;
				case 3:	// Reverb
					mbReverb.Value = newdata.Rescale( mbReverb.Minimum, mbReverb.Maximum );

					if( track != null )
					{
						MidiPlayer.Play( new Controller(0,(byte)(track.Number-1),91/*reverb*/,(byte)mbReverb.Value ) );
					}
					break;
				case 4:	// Pitch bend
					mbPitchBend.Value = newdata.Rescale( mbPitchBend.Minimum, mbPitchBend.Maximum );

					if( track != null )
					{
						// The bar gives 0-127 with 64 as its centre default; times 128 it spans
						// the wheel's 0..0x3FFF with 64 at the centre, 0x2000.
						MidiPlayer.Play( new PitchWheel(0, (byte)(track.Number-1), (int)mbPitchBend.Value * 128 ) );
					}
					break;
			}
		}

		/// <summary>
		/// Creates an XML representation of this item.
		/// Use FromXML() to restore state from the element created
		///  with this method
		/// </summary>
		public override XmlElement ToXML( XmlDocument xDoc )
		{
			XmlAttribute xAttr = null;
			// The base item's element is built first; the track attribute is added only when a
			// track is set.
			XmlElement xItem = base.ToXML( xDoc );

			if( track != null )
			{
				xAttr = xDoc.CreateAttribute( "", "track", "" );
				xAttr.InnerText = track.Number.ToString();
				xItem.Attributes.Append( xAttr );
			}

			return xItem;
		}

		/// <summary>
		/// Sets up this item based on data in elements generated from ToXML()
		/// </summary>
		public override void FromXML( XmlNode xNode )
		{
			base.FromXML( xNode );

			// A missing attribute leaves the current track unchanged. Non-numeric text makes
			// int.Parse throw.
			XmlAttribute xTrack = xNode.Attributes["track"];
			if( xTrack != null )
			{
				Track = MidiTrackInfo.FromTrackNumber(
					int.Parse( xTrack.InnerText )
					);
			}
		}

		/// <summary>
		/// Called when the track patch has changed
		/// </summary>
		private void track_PatchChange(object sender, EventArgs e)
		{
			// This handler is attached only while a track is assigned, so track is set whenever it
			// runs.
			txtTrack.Text = track.ToString();
		}

		/// <summary>
		/// These handlers send the same messages as the socket cases, so dragging a bar by hand has
		/// the same effect as socket input.
		/// </summary>
		private void mbVolume_ValueChanged(object sender, System.EventArgs e)
		{
			if( track != null )
			{
				MidiPlayer.Play( new Controller(0, (byte)(track.Number-1), 7/*volume*/, (byte)mbVolume.Value ) );
			}
		}

		private void mbPan_ValueChanged(object sender, System.EventArgs e)
		{
			if( track != null )
			{
				MidiPlayer.Play( new Controller(0, (byte)(track.Number-1), 10/*pan*/, (byte)mbPan.Value ) );
			}
		}

		private void mbModulation_ValueChanged(object sender, System.EventArgs e)
		{
			if( track != null )
			{
				MidiPlayer.Play( new Controller(0, (byte)(track.Number-1), 1/*modulation*/, (byte)mbModulation.Value ) );
			}
		}

		private void mbReverb_ValueChanged(object sender, System.EventArgs e)
		{
			if( track != null )
			{
				MidiPlayer.Play( new Controller(0, (byte)(track.Number-1), 91/*reverb*/, (byte)mbReverb.Value ) );
			}
		}

		private void mbPitchBend_ValueChanged(object sender, System.EventArgs e)
		{
			if( track != null )
			{
				// This uses the same ×128 mapping as the pitch-bend socket case, so a value of 64
				// becomes the wheel centre, 8192.
				MidiPlayer.Play( new PitchWheel(0, (byte)(track.Number-1), (int)mbPitchBend.Value * 128 ) );
			}
		}
	}
}
