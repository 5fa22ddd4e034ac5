using Android.Support.V4.View;

namespace FidelityCardMobile
{
    /// <summary>
    /// A PageIndicator is responsible to show an visual indicator on the total views
    /// and the current visible view.
    /// </summary>
	public interface PageIndicator : ViewPager.IOnPageChangeListener
	{
		/// <summary>
		/// Bind the indicator to a ViewPager.
		/// </summary>
		/// <param name="view"></param>
		void SetViewPager(ViewPager view);

		/// <summary>
		/// Bind the indicator to a ViewPager.
		/// </summary>
		/// <param name="view"></param>
		/// <param name="initialPosition"></param>
		void SetViewPager(ViewPager view, int initialPosition);

		/// <summary>
		/// <para>Set the current page of both the ViewPager and indicator.</para>
		///
		/// <para>This <strong>must</strong> be used if you need to set the page before
		/// the views are drawn on screen (e.g., default start page).</para>
		/// </summary>
		/// <param name="item"></param>
		void SetCurrentItem(int item);

		/// <summary>
		/// Set a page change listener which will receive forwarded events.
		/// </summary>
		void SetOnPageChangeListener(ViewPager.IOnPageChangeListener listener);

		/// <summary>
		/// Notify the indicator that the fragment list has changed.
		/// </summary>
		void NotifyDataSetChanged();
	}
}
