/*
 * Keeps the state of the single view tile shared by SystemControl, the frame pump and the player.
 * That state covers camera, status, name, codec, frame count, stream type and the sequence numbers
 * of requests this tile issued. Init resets all of it to an EMPTY tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenvoLin
{
	public class TileInfo
	{
		// Singleton
		private static TileInfo instance = null;
		private static readonly object padlock = new object();

		public int CameraUID;
		public TILE_STATUS Status;
		public string Name;


		public int TotalFrameCount;
		public int VideoCodecType;

        private ushort streamType;
        public ushort StreamType { get { return streamType; } set { streamType = value; } }
		TileInfo()
		{
			Init();
		}

		public static TileInfo Instance
		{

			get
			{
				lock (padlock)
				{
					if (instance == null)
						instance = new TileInfo();

					return instance;
				}

			}
		}
		
		public void Init()
		{
			CameraUID = 0;
			Status = TILE_STATUS.EMPTY;
			Name = "";

			VideoCodecType = 0;
			
			TotalFrameCount = 0;

			// TrimExcess also releases the list's spare capacity.
			seqs.Clear();
			seqs.TrimExcess();

		}

		private List<UInt32> seqs = new List<UInt32>();
		public void AddSeq(UInt32 seq)
		{
			seqs.Add(seq);
		}
		public Boolean IsSeq(UInt32 seq)
		{
			// A linear search. Duplicate entries are allowed and simply match.
			return seqs.Contains(seq);
		}
	}
}
