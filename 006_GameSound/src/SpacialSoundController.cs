/*
 * Extends the base sound controller with 3D control: it wraps the DirectSound buffer in a
 * Buffer3D, exposes position, velocity and rolloff distances, and animates moves over time.
 * SoundEngine.Get3DSound creates it and assigns Sound, which builds the Buffer3D, so the 3D
 * members need Sound set first. Each engine Update reaches Update here, which runs the base update
 * and then moves the position linearly from start to target, raising FinishedMove on arrival.
 * SwapDevice rebuilds the buffer and its 3D state on a new device.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using SystemUtilities;
using Buffer = Microsoft.DirectX.DirectSound.Buffer;

namespace GameSound
{
	public partial class SpacialSoundController : SoundController, IAudioControlPosition
	{
		private Buffer3D snd3D = null;

		/// <summary>
		/// Start and target of the active move; nMoveTime is its duration and fMoveElapsed the time
		/// accumulated toward it.
		/// </summary>
		private Vector3 vMoveDefault;
		private Vector3 vMoveStart;
		private Vector3 vMoveTarget;
		private float fMoveElapsed = 0.0f;
		private int nMoveTime = 0;
		public event EventHandler FinishedMove;

		public SpacialSoundController(SoundEngine newParent):base(newParent)
		{
		}

		/// <summary>
		/// A nonzero duration is the only marker of a move in progress.
		/// </summary>
		public bool IsMoving()
		{
			if (nMoveTime !=0) return true;
			return false;
		}

		public override bool IsChanging()
		{
			return base.IsChanging() || IsMoving();
		}

		/// <summary>
		/// Locks the old buffer, the same object Update locks, so an update cannot run on it
		/// mid-swap.
		/// </summary>
		internal override void SwapDevice(Device newdevice)
		{
			if(snd == null)
			{
				Recycle();
				return;
			}
			lock(snd)
			{
				// A fresh buffer is loaded from the file, and 3D settings, play position,
				// frequency and volume are copied to it before the old one is stopped.
				Buffer newbuffer = new Buffer(File.FullName,
					SoundEngine.dxBuff3DDesc, newdevice);
				Buffer3D new3D = new Buffer3D(newbuffer);
				new3D.Mode = snd3D.Mode;
				new3D.MinDistance = snd3D.MinDistance;
				new3D.MaxDistance = snd3D.MaxDistance;
				new3D.Position = snd3D.Position;
				new3D.Velocity = snd3D.Velocity;

		

				newbuffer.SetCurrentPosition(snd.PlayPosition);
				newbuffer.Frequency = snd.Frequency;
				newbuffer.Volume = snd.Volume;

				// A paused sound is not restarted, but its play position carries over to the new
				// buffer.
				if(IsPlaying() && !IsPaused())
				{
					newbuffer.Play(priority, isLooping | parent.TerminationMethod);
				}

				snd.Stop();

				snd3D.Dispose();
				snd.Dispose();
				snd = newbuffer;
				snd3D = new3D;
			}
		}

		///////////////////////////////////////////////////////////////////////
		//======================== Get/Set Methods ============================//
		internal override Buffer Sound
		{
			set
			{
				snd = value;

				if(snd != null)
				{
					// Volume and frequency defaults are read from the buffer once it is known to
					// be present.
					nVolumeDefault = snd.Volume;
					nFrequencyDefault = snd.Frequency;
					// Throws ArgumentException when the buffer was made without 3D control, as one
					// from GetSound is.
					if(snd.Caps.Control3D)
					{
						snd3D = new Buffer3D(snd);
						snd3D.Mode = SoundEngine.sndMode3D;
						snd3D.MinDistance = parent.NearRolloff;
						snd3D.MaxDistance = parent.FarRolloff;
					}
					else
						throw new System.ArgumentException("Buffer is not enabled for 3D control - Control3D flag must be set.", "Sound");
				}
			}

			get
			{
				return snd;
			}
		}

		public Vector3 Position {get{ return snd3D.Position; } set{snd3D.Position = value;}}
		public Vector3 Velocity {get{ return snd3D.Velocity; } set{snd3D.Velocity = value;}}

		public void TranslatePosition(float x, float y, float z)
		{
			// Vector3 is a struct, so the position is read, changed and written back; changing the
			// returned copy alone would not move the sound.
			Vector3 newVec3 = snd3D.Position;
			newVec3.X = newVec3.X + x;
			newVec3.Y = newVec3.Y + y;
			newVec3.Z = newVec3.Z + z;
			snd3D.Position = newVec3;
		}

		public void TranslatePosition(Vector3 vec)
		{
			Vector3 newVec3 = snd3D.Position;
			newVec3.Add(vec);
			snd3D.Position = newVec3;
		}

		public void ChangeVelocity(float x, float y, float z)
		{
			Vector3 newVec3 = snd3D.Velocity;
			newVec3.X = newVec3.X + x;
			newVec3.Y = newVec3.Y + y;
			newVec3.Z = newVec3.Z + z;
			snd3D.Velocity = newVec3;
		}

		public void ChangeVelocity(Vector3 vec)
		{
			Vector3 newVec3 = snd3D.Velocity;
			newVec3.Add(vec);
			snd3D.Velocity = newVec3;
		}

		/// <summary>
		/// Setting one of these moves that coordinate to the value and keeps the other two.
		/// </summary>
		public float PositionX{get{ return snd3D.Position.X; } set{ Vector3 newVec3 = snd3D.Position; newVec3.X = value; snd3D.Position = newVec3; } }
		public float PositionY{get{ return snd3D.Position.Y; } set{ Vector3 newVec3 = snd3D.Position; newVec3.Y = value; snd3D.Position = newVec3; } }
		public float PositionZ{get{ return snd3D.Position.Z; } set{ Vector3 newVec3 = snd3D.Position; newVec3.Z = value; snd3D.Position = newVec3; } }

		public float VelocityX{get{ return snd3D.Velocity.X; } set{ Vector3 newVec3 = snd3D.Velocity; newVec3.X = value; snd3D.Velocity = newVec3; } }
		public float VelocityY{get{ return snd3D.Velocity.Y; } set{ Vector3 newVec3 = snd3D.Velocity; newVec3.Y = value; snd3D.Velocity = newVec3; } }
		public float VelocityZ{get{ return snd3D.Velocity.Z; } set{ Vector3 newVec3 = snd3D.Velocity; newVec3.Z = value; snd3D.Velocity = newVec3; } }

		public void Set3DPosition(float x, float y, float z)
		{
			snd3D.Position = new Vector3(x,y,z);
		}

		public void Set3DVelocity(float x, float y, float z)
		{
			snd3D.Velocity = new Vector3(x,y,z);
		}

		public void SetDefaultRolloff()
		{
			snd3D.MinDistance = parent.NearRolloff;
			snd3D.MaxDistance = parent.FarRolloff;
		}

		public void SetRolloff(float near, float far)
		{
			snd3D.MinDistance = near;
			snd3D.MaxDistance = far;
		}

		///////////////////////////////////////////////////////////////////////
		//=============================// ITask Methods \\======================
		internal override void Update(float fElapsed)
		{
			if(snd == null)
				return;
			lock(snd)
			{
				// Checked again inside the lock because the field may have been cleared after the
				// first check.
				if(snd == null)
					return;

				base.Update(fElapsed);

				//Handle Movement Changes
				Vector3 temp = new Vector3(0.0f, 0.0f, 0.0f);
				float interp = 0.0f;
				if(nMoveTime != 0)
				{
					fMoveElapsed += fElapsed;
					// interp is the elapsed fraction of the duration, clamped at 1: nMoveTime 2500
					// and fMoveElapsed 1250 give 0.5, the midpoint of start and target.
					interp = (float)Math.Min(((fMoveElapsed)/nMoveTime), 1.0f);
					temp.X = (interp*vMoveTarget.X)+((1-interp)*vMoveStart.X);
					temp.Y = (interp*vMoveTarget.Y)+((1-interp)*vMoveStart.Y);
					temp.Z = (interp*vMoveTarget.Z)+((1-interp)*vMoveStart.Z);
					snd3D.Position = temp;

					// Once interp reaches 1 the blend yields the target exactly, so this test ends
					// the move, records the end point and raises FinishedMove.
					if(temp.Equals(vMoveTarget))
					{
						nMoveTime = 0;
						vMoveDefault = snd3D.Position;
						if(FinishedMove != null)
							FinishedMove(this, new EventArgs());
					}
				}
			}
		}

		public void MoveTo(float x, float y, float z, SoundAlterSpeed nStep) { MoveTo(x ,y ,z , (int)nStep); }
		public void DivertTo(float x, float y, float z, SoundAlterSpeed nStep) { DivertTo(x ,y ,z , (int)nStep); }
	}
}
