using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;
using CambienceEcology.Dictionary;

namespace UserAssembly
{
	/// <summary>
	/// The item made by dragging a user from the user list into an ecology. It shows that user
	/// and whether they are connected, and puts the status on its hook: 1 online, 0 otherwise.
	/// </summary>
	public class UserItem : EcologyItem
	{
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblStatus;
		private System.ComponentModel.IContainer components = null;

		private string user = "";
		private UserStatus status = UserStatus.Unknown;

		public UserItem() : base()
		{
			InitializeComponent();
			Icon = Image.FromStream(GetType().Assembly.GetManifestResourceStream("UserAssembly.images.user.gif"));

			AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), lblStatus.Top + (lblStatus.Height - 15) / 2);

			DictionaryServer.Instance.UserAdded += new DictionaryUserEventHandler(Instance_UserAdded);
			DictionaryServer.Instance.UserRemoved += new DictionaryUserEventHandler(Instance_UserRemoved);
			DictionaryServer.Instance.UserUpdated += new DictionaryUserEventHandler(Instance_UserUpdated);
		}

		protected override void Dispose( bool disposing )
		{
			DictionaryServer.Instance.UserAdded -= new DictionaryUserEventHandler(Instance_UserAdded);
			DictionaryServer.Instance.UserRemoved -= new DictionaryUserEventHandler(Instance_UserRemoved);
			DictionaryServer.Instance.UserUpdated -= new DictionaryUserEventHandler(Instance_UserUpdated);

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
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblStatus = new System.Windows.Forms.Label();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(104, 24);
			this.lblCaption.Text = "User";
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
			this.pnlMain.Controls.Add(this.txtUser);
			this.pnlMain.Controls.Add(this.lblStatus);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(128, 80);
			this.pnlMain.Controls.SetChildIndex(this.lblStatus, 0);
			this.pnlMain.Controls.SetChildIndex(this.txtUser, 0);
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
			// txtUser
			// 
			this.txtUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtUser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtUser.Location = new System.Drawing.Point(8, 32);
			this.txtUser.Name = "txtUser";
			this.txtUser.ReadOnly = true;
			this.txtUser.Size = new System.Drawing.Size(112, 20);
			this.txtUser.TabIndex = 3;
			this.txtUser.Text = "(no user)";
			this.toolTip.SetToolTip(this.txtUser, "The name, location, and computer of this user.");
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(8, 56);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(112, 16);
			this.lblStatus.TabIndex = 4;
			this.lblStatus.Text = "Unknown";
			this.toolTip.SetToolTip(this.lblStatus, "Whether this user is connected; the hook gives 1 while online.");
			// 
			// UserItem
			// 
			base.Caption = "User";
			this.Name = "UserItem";
			this.Size = new System.Drawing.Size(128, 80);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The computer of the user this item follows.
		/// </summary>
		public string User
		{
			get { return user; }
			set
			{
				user = value;
				txtUser.Text = user;
				DictionaryUser du = DictionaryServer.Instance.GetUser(user);
				if (du != null)
				{
					txtUser.Text = du.ToString();
					SetStatus(UserStatus.Online);
				}
				else SetStatus(UserStatus.Offline);
			}
		}

		private void SetStatus(UserStatus newstatus)
		{
			status = newstatus;
			lblStatus.Text = status.ToString();
			((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, (status == UserStatus.Online) ? 1 : 0));
		}

		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlElement xRoot = base.ToXML(xDoc);

			XmlAttribute attr = xDoc.CreateAttribute("", "user", "");
			attr.InnerText = user;
			xRoot.Attributes.Append(attr);

			return xRoot;
		}

		public override void FromXML(XmlNode xNode)
		{
			base.FromXML(xNode);

			User = xNode.Attributes["user"].InnerText;
		}

		#region Event Handlers
		private void Instance_UserAdded(DictionaryUser du)
		{
			if (du.Computer == user) User = user;
		}

		private void Instance_UserRemoved(DictionaryUser du)
		{
			if (du.Computer == user) SetStatus(UserStatus.Offline);
		}

		private void Instance_UserUpdated(DictionaryUser du)
		{
			if (du.Computer == user) txtUser.Text = du.ToString();
		}
		#endregion
	}
}
