/*
 * Holds a saved diagram layout as a fixed tree. A SavedDiagram owns three SavedCharts, and each
 * chart owns two Y axes and one X axis. Each SavedAxis keeps a list of SavedSerie entries, each
 * pairing a Link with a legend position. The Change methods overwrite stored settings, and the
 * Close methods cascade down the tree to restore defaults without discarding any objects.
 */
using System;
using System.Collections.Generic;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;

namespace ThyroWCFLibrary.Model
{
	public class SavedDiagram
	{
		/// <summary>
		/// Always three charts, numbered 0 to 2 and created invisible.
		/// </summary>
		private SavedChart[] mCharts;
		private bool mStreaming;
		private bool mFullGraph;

		//----------------------------------
		public bool		oStreaming
		{
			get { return mStreaming; }
			set { mStreaming = value;}
		}

		public bool		oFullGraph
		{
			get { return mFullGraph; }
			set { mFullGraph = value;}
		}

		public SavedChart[]	oCharts
		{
			get { return mCharts; }
		}

		//----------------------------------

		public SavedDiagram()
		{
			// Defaults are streaming on and full graph off; Close restores the same values.
			mStreaming = true;
			mFullGraph = false;
			mCharts = new SavedChart[3];
			mCharts[0] = new SavedChart(0, false);
			mCharts[1] = new SavedChart(1, false);
			mCharts[2] = new SavedChart(2, false);
		}

		public void	Change(bool _streaming, bool _fullGraph)
		{
			mStreaming = _streaming;
			mFullGraph = _fullGraph;
		}

		public void	Close()
		{
			mStreaming = true;
			mFullGraph = false;
			// Resets each chart's contents but keeps the chart objects and their numbers.
			foreach (var x in mCharts)
			{
				x.Close();
			}
		}
	}



	public class SavedChart
	{
		private int					mNo;
		public bool					mVisible;
		private SavedAxis[]	mYAxis;
		private SavedAxis		mXAxis;

		//----------------------------------
		public int oNo
		{
			get { return mNo; }
			set { mNo = value;}
		}

		public bool oVisible
		{
			get { return mVisible; }
			set { mVisible = value;}
		}

		public SavedAxis[]		oYAxis
		{
			get { return mYAxis; }
		}

		public SavedAxis		oXAxis
		{
			get { return mXAxis; }
		}

		//----------------------------------

		public SavedChart(int _no, bool _visible)
		{
			mNo = _no;
			mVisible = _visible;
			// Two Y axes, numbered 0 and 1; the X axis is also numbered 0.
			mYAxis = new SavedAxis[2];
			mYAxis[0] = new SavedAxis(0);
			mYAxis[1] = new SavedAxis(1);
			mXAxis = new SavedAxis(0);
		}

		public SavedChart(int _no, bool _visible, SavedAxis[] _YAxis, SavedAxis _XAxis)
		{
			mNo = _no;
			mVisible = _visible;
			// The array and axis are stored as the references passed in.
			mYAxis = _YAxis;
			mXAxis = _XAxis;
		}

		public void	Change(int _no, bool _visible)
		{
			mNo = _no;
			mVisible = _visible;
		}

		public void	Close()
		{
			// mNo is kept; only visibility and the axis contents are reset.
			mVisible = false;
			mXAxis.Close();
			mYAxis[0].Close();
			mYAxis[1].Close();
		}
	}



	public class SavedAxis
	{
		private int									mNo;
		private int									mCountSerie;
		/// <summary>
		/// The limits are stored as IComparable; every constructor default and every Close sets
		/// them to a boxed int 0.
		/// </summary>
		private IComparable					mActMin;
		private IComparable					mActMax;
		private IComparable					mMin;
		private IComparable					mMax;
		private List<SavedSerie>	mSeries;

		//----------------------------------
		public int					oNo
		{
			get { return mNo; }
			set { mNo = value;}
		}

		public int					oCountSerie
		{
			get { return mCountSerie; }
			set { mCountSerie = value;}
		}

		public IComparable	oActMin
		{
			get { return mActMin; }
			set { mActMin = value;}
		}

		public IComparable	oActMax
		{
			get { return mActMax; }
			set { mActMax = value;}
		}

		public IComparable	oMin
		{
			get { return mMin; }
			set { mMin = value;}
		}

		public IComparable	oMax
		{
			get { return mMax; }
			set { mMax = value;}
		}

		public List<SavedSerie>	oSeries
		{
			get { return mSeries; }
		}

		//----------------------------------

		public SavedAxis(int _no)
		{
			mNo = _no;
			// The count starts at 0 and is kept separately from the series list, which this class
			// never syncs with it.
			mCountSerie = 0;
			mActMin = 0;
			mActMax = 0;
			mMin = 0;
			mMax = 0;
			mSeries = new List<SavedSerie>();
		}

		public SavedAxis(int 				_no,
										 int 					_countSerie,
										 IComparable	_actMin,
										 IComparable		_actMax,
										 IComparable	_min,
										 IComparable		_max,
										 List<SavedSerie> _series)
		{
			mNo = _no;
			mCountSerie = _countSerie;
			mActMin = _actMin;
			mActMax = _actMax;
			mMin = _min;
			mMax = _max;
			// Copies the entries into a fresh list, so later changes to the caller's list do not
			// affect this axis; the SavedSerie objects themselves are shared. A null _series
			// throws here, unlike in Change.
			mSeries = new List<SavedSerie>();
			foreach (var ss in _series)
			{
				mSeries.Add(ss);
			}
		}

		public void Change(int								_no,
											int						_countSerie,
											IComparable 	_actMin,
											IComparable		_actMax,
											IComparable		_min,
											IComparable		_max,
											List<SavedSerie> _series)
		{
			mNo = _no;
			mCountSerie = _countSerie;
			mActMin = _actMin;
			mActMax = _actMax;
			mMin = _min;
			mMax = _max;
			// Series are appended, not replaced: an axis holding two series, changed with a list
			// of one, ends with three. A null list leaves the series unchanged.
			if (_series != null)
			{
				foreach (var ss in _series)
				{
					mSeries.Add(ss);
				}
			}
		}

		public void Close()
		{
			mCountSerie = 0;
			mActMin = 0;
			mActMax = 0;
			mMin = 0;
			mMax = 0;
			// Empties the series list, while mNo is kept.
			mSeries.Clear();
		}
	}



	public class SavedSerie
	{
		/// <summary>
		/// The series' position in the chart legend.
		/// </summary>
		private int	mPositionLegend;
		private Link mLink;

		//----------------------------------
		public int	oPositionLegend
		{
			get { return mPositionLegend; }
			set { mPositionLegend = value;}
		}

		public Link	oLink
		{
			get { return mLink; }
			set { mLink = value;}
		}

		//----------------------------------

		public SavedSerie(int _position, Link _link)
		{
			mPositionLegend = _position;
			mLink = _link;
		}

		public void Change(int _position, Link _link)
		{
			mPositionLegend = _position;
			mLink = _link;
		}
	}
}
