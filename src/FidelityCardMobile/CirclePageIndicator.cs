/*
 * Draws a row of circles, one per page of a bound ViewPager, with the current page's circle
 * filled. SetViewPager registers the view as the pager's page-change listener. A page selection
 * moves the filled circle, and every event is passed on to an optional second listener.
 * SetCurrentItem needs SetViewPager to have been called first.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace FidelityCardMobile
{
	/// <summary>
	/// One circle per page of the bound ViewPager, the current page's circle filled.
	/// </summary>
	public class CirclePageIndicator : View, PageIndicator
	{
		/// <summary>
		/// Measured in canvas pixels, with no density scaling.
		/// </summary>
		const float Radius = 8f;

		ViewPager viewPager;
		ViewPager.IOnPageChangeListener listener;
		int currentPage;
		Paint fillPaint = new Paint();
		Paint strokePaint = new Paint();

		public CirclePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			fillPaint.SetStyle(Paint.Style.Fill);
			strokePaint.SetStyle(Paint.Style.Stroke);
		}

		public void SetViewPager(ViewPager view)
		{
			viewPager = view;
			viewPager.AddOnPageChangeListener(this);
			Invalidate();
		}

		public void SetViewPager(ViewPager view, int initialPosition)
		{
			SetViewPager(view);
			SetCurrentItem(initialPosition);
		}

		public void SetCurrentItem(int item)
		{
			viewPager.CurrentItem = item;
			currentPage = item;
			Invalidate();
		}

		public void SetOnPageChangeListener(ViewPager.IOnPageChangeListener listener)
		{
			this.listener = listener;
		}

		public void NotifyDataSetChanged()
		{
			Invalidate();
		}

		public void OnPageScrollStateChanged(int state)
		{
			if (listener != null)
				listener.OnPageScrollStateChanged(state);
		}

		/// <summary>
		/// Scrolling is only forwarded; the filled circle moves when a page is selected, not during
		/// the swipe.
		/// </summary>
		public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
		{
			if (listener != null)
				listener.OnPageScrolled(position, positionOffset, positionOffsetPixels);
		}

		public void OnPageSelected(int position)
		{
			currentPage = position;
			Invalidate();
			if (listener != null)
				listener.OnPageSelected(position);
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			if (viewPager == null || viewPager.Adapter == null)
				return;

			// A row of circles from the left edge, three radii apart.
			int count = viewPager.Adapter.Count;
			for (int i = 0; i < count; i++)
			{
				float cx = Radius * 2 + i * Radius * 3;
				canvas.DrawCircle(cx, Radius * 2, Radius, i == currentPage ? fillPaint : strokePaint);
			}
		}
	}
}
