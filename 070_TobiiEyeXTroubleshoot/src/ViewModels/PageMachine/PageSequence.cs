/*
 * Tracks the current position in an ordered list of pages and raises leave and enter events when
 * the position moves. SetWorkflow must be called first: it installs the list and resets the
 * position to zero without raising any events. Next, Prev, Reset and the CurrentPage setter all go
 * through SetCurrentPage. SetCurrentPage ignores a move to the current index, and otherwise raises
 * PageLeave for the old page before PageEnter for the new one. A shared lock guards the list and
 * the index, but the events are raised outside it.
 */
using System;
using System.Linq;

namespace Tobii.EyeX.Troubleshoot.ViewModels.PageMachine
{
    public class PageSequence
    {
	    private ScanAndFixPageIndex[] _pageWorkflow;
	    private int _currentPage;
	    private object _syncRoot = new object(); 

		public event EventHandler<ScanAndFixPageIndex> PageEnter;
        public event EventHandler<ScanAndFixPageIndex> PageLeave;

	    public ScanAndFixPageIndex[] Workflow
	    {
		    // Returns a copy, so callers cannot reorder the live list.
		    get { return _pageWorkflow.ToArray(); }
	    }

		public bool IsFirstPage 
		{
			get { return (_currentPage <= 0); }
		}

	    public bool IsLastPage
	    {
		    get { return (_currentPage >= _pageWorkflow.Length - 1); }
	    }

		public ScanAndFixPageIndex CurrentPage
	    {
		    get
		    {
			    return _pageWorkflow[_currentPage];
		    }

		    set
		    {
				int index;
			    lock (_syncRoot)
			    {
				    // A page that is not in the list is ignored; a page that appears more than
				    // once resolves to its first position.
				    index = Array.IndexOf(_pageWorkflow, value);
			    }
			    if (index >= 0)
			    {
					SetCurrentPage(index);
			    }
		    }
	    }

		public  void SetWorkflow(params ScanAndFixPageIndex[] workflow)
	    {
			lock (_syncRoot)
			{
				_pageWorkflow = workflow; 
				_currentPage = 0;
			}
	    } 

		public void OnPageEnter(ScanAndFixPageIndex page)
	    {
			var handler = PageEnter;
			if (handler != null)
			{
				handler(this, page);
			}
	    }

		public void OnPageLeave(ScanAndFixPageIndex page)
	    {
			var handler = PageLeave;
			if (handler != null)
			{
				handler(this, page);
			}
	    }

		public void Reset()
	    {
			SetCurrentPage(0);
	    }
		
		private void SetCurrentPage(int value)
		{
			ScanAndFixPageIndex previousPage;
			ScanAndFixPageIndex nextPage;
			// events are raised outside the lock so that handlers
			// may call back into this sequence without deadlocking.
			lock (_syncRoot)
			{
				if (value == _currentPage)
				{
					return;
				}
				previousPage = CurrentPage;
			}

			OnPageLeave(previousPage);
			lock (_syncRoot)
			{
				_currentPage = value;
				nextPage = CurrentPage;
			}
			OnPageEnter(nextPage);
		}

		public void Next()
	    {
		    if (IsLastPage)
		    {
			    return;
		    }
		    SetCurrentPage(_currentPage + 1);
	    }

		public void Prev()
		{
			if (IsFirstPage)
			{
				return;
			}
			SetCurrentPage(_currentPage - 1);
		}
    }
}
