/*
 * Inverts an incoming scaled value within its own range and passes it on. The constructor builds
 * the controls, then adds one output hook and one input socket tied to that hook. Each update on
 * the socket is reflected as minimum + maximum − value, shown on the meter and sent out through
 * the hook. The meter is enabled only while the socket is connected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CambienceEcology;
using CambienceEcology.Controls;

namespace ToolAssembly
{
  public class InverseItem : EcologyItem
  {
    private MagnitudeBar mbDifference;
    private System.ComponentModel.IContainer components = null;
    #region Designer Code
    
    public InverseItem() 
    {
      InitializeComponent();
      base.Icon = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.invert_small.gif"));

      // The offset centres the connector on the meter: with Top 32 and Height 24 it is 32 + (24 −
      // 15) / 2 = 36 by integer division.
      AddHook(new ItemHook(this.mbDifference.ScaleData), mbDifference.Top + (mbDifference.Height - 15) / 2);

      // The hook must already exist, because Hooks[0] is the one added just above.
      AddSocket(new ItemSocket(), mbDifference.Top + (mbDifference.Height - 15) / 2, Hooks[0] as ItemHook);

      foreach(ItemSocket s in Sockets)
        s.ConnectionChanged += new EventHandler(s_ConnectionChanged);
    }
    
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null)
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
      this.mbDifference = new CambienceEcology.Controls.MagnitudeBar();
      this.pnlTitlebar.SuspendLayout();
      this.pnlMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblCaption
      // 
      this.lblCaption.Name = "lblCaption";
      this.lblCaption.Size = new System.Drawing.Size(104, 24);
      this.lblCaption.Text = "Inverse";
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
      this.pnlTitlebar.Size = new System.Drawing.Size(126, 24);
      this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
      // 
      // pnlMain
      // 
      this.pnlMain.Controls.Add(this.mbDifference);
      this.pnlMain.Name = "pnlMain";
      this.pnlMain.Size = new System.Drawing.Size(128, 64);
      this.pnlMain.Controls.SetChildIndex(this.mbDifference, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
      // 
      // btnClose
      // 
      this.btnClose.Location = new System.Drawing.Point(109, 4);
      this.btnClose.Name = "btnClose";
      this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
      // 
      // btnHide
      // 
      this.btnHide.Location = new System.Drawing.Point(93, 4);
      this.btnHide.Name = "btnHide";
      this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
      // 
      // mbDifference
      // 
      this.mbDifference.AllowClick = false;
      this.mbDifference.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.mbDifference.BarBackColor = System.Drawing.SystemColors.ControlDark;
      this.mbDifference.BarForeColor = System.Drawing.Color.Magenta;
      this.mbDifference.Caption = "Inverse";
      this.mbDifference.CenterIndicator = true;
      this.mbDifference.CenterIndicatorColor = System.Drawing.Color.Black;
      this.mbDifference.DecimalSnap = -1;
      this.mbDifference.Default = 0;
      this.mbDifference.Enabled = false;
      this.mbDifference.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
      this.mbDifference.HilightBackBar = false;
      this.mbDifference.HilightCenterIndicator = true;
      this.mbDifference.HilightForeBar = true;
      this.mbDifference.Location = new System.Drawing.Point(8, 32);
      this.mbDifference.Maximum = 1;
      this.mbDifference.Minimum = 0;
      this.mbDifference.Name = "mbDifference";
      this.mbDifference.Origin = 0;
      this.mbDifference.Size = new System.Drawing.Size(112, 24);
      this.mbDifference.TabIndex = 3;
      this.toolTip.SetToolTip(this.mbDifference, "A meter representing the inverse value of the incoming signal.");
      this.mbDifference.Value = 0;
      // 
      // InverseItem
      // 
      base.Caption = "Inverse";
      this.Name = "InverseItem";
      this.Size = new System.Drawing.Size(128, 64);
      this.pnlTitlebar.ResumeLayout(false);
      this.pnlMain.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    #endregion
    private ScaledValue Operation(ScaledValue newval)
    {
      ScaledValue value_new = new ScaledValue(newval);
      // Mirrors the value within its range: minimum 2, maximum 10, value 3 gives 2 + (10 − 3) = 9.
      value_new.Value = (newval.Minimum) + (newval.Maximum - newval.Value);
      return value_new;
    }

    protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
    {
      // Only socket 0 exists, so updates with any other index are ignored.
      switch(index)
      {
        case 0:
        {
          mbDifference.ScaleData = Operation(newdata);
          (this.Hooks[0] as ItemHook).DoNotify(mbDifference.ScaleData);
          break;
        }
      }
    }	
    #region Eventhandlers
    private void s_ConnectionChanged(object sender, EventArgs e)
    {
      // Enables the meter when the socket gains a connection and disables it when the connection
      // is removed.
      mbDifference.Enabled = ((ItemSocket)sender).Connection != null;
    }
    #endregion
  }
}
