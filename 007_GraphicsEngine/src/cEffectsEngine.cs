/*
 * Keeps an ordered list of effects and draws them onto DrawingSurface at a time index the caller
 * supplies. CleanUp then drops those that have finished. Effects earlier in the list are drawn
 * first, so they end up underneath.
 */
using System;
using System.Collections;
using Microsoft.DirectX.DirectDraw;

namespace GraphicsEngine
{
	public class cEffectsEngine
	{
		public ArrayList alEffects=new ArrayList();
		double dTimeIndex=0;
		SurfaceEntry seDrawSurface=null;

		public cEffectsEngine()
		{
		}

		public void DrawToSurface(double timeindex)
		{
			// Effects read this through TimeIndex while they draw.
			dTimeIndex=timeindex;
			// Hidden effects still advance their loop clock, so they stay in phase. The list must
			// not be changed during this loop, because ArrayList enumeration throws if it is.
			foreach (SpecialEffect se in alEffects)
				if (se.Visible) se.Draw();
					else se.HandleLoop();
		}

		public void CleanUp()
		{
			int i=0;
			SpecialEffect temp=null;
			while (i<alEffects.Count)
			{
				temp=(SpecialEffect) alEffects[i];
				// The index advances only when nothing was removed, because RemoveAt shifts the
				// later items down.
				if (temp.Finished) alEffects.RemoveAt(i); else i++;
			}
		}

		/// <summary>
		/// Setting Parent starts the effect at the current TimeIndex. The effect is appended, so it
		/// is drawn on top.
		/// </summary>
		public void Add(SpecialEffect e) { e.Parent=this; alEffects.Add(e); }
		/// <summary>
		/// Inserting at the front draws the effect beneath all the others.
		/// </summary>
		public void AddUnder(SpecialEffect e) { e.Parent=this; alEffects.Insert(0,e); }
		public void Remove(SpecialEffect e) { e.Parent=null; alEffects.Remove(e); }

		public double TimeIndex { get{ return dTimeIndex; } set{ dTimeIndex=value; } }
		public SurfaceEntry DrawingSurface { get{ return seDrawSurface; } set{ seDrawSurface=value; } }
	}
}
