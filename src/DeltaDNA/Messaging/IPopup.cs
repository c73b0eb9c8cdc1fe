using System.Collections.Generic;

namespace DeltaDNA.Messaging
{
    /// <summary>
    /// For use if making custom popup handlers
    /// </summary>
    public interface IPopup
    {
	    /// <summary>
	    /// Raised before the popup is prepared
	    /// </summary>
        event System.EventHandler BeforePrepare;
	    
	    /// <summary>
	    /// Raised after the popup is prepared
	    /// </summary>
        event System.EventHandler AfterPrepare;
	    
	    /// <summary>
	    /// Raised before the popup becomes visible
	    /// </summary>
        event System.EventHandler BeforeShow;
	    
	    /// <summary>
	    /// Raised before the popup is closed
	    /// </summary>
        event System.EventHandler BeforeClose;
	    
	    /// <summary>
	    /// Raised after the popup is closed
	    /// </summary>
        event System.EventHandler AfterClose;
	    
	    /// <summary>
	    /// Raised whenever a user dismisses the popup
	    /// </summary>
        event System.EventHandler<PopupEventArgs> Dismiss;
        
	    /// <summary>
	    /// Raised when the user takes an action that results in a call to GameEventHandler.SendClientEvents()
	    /// </summary>
        event System.EventHandler<PopupEventArgs> Action;

        /// <summary>
        /// Must be callable pre-show.  This sets all the data 
        /// for the handler to display, and compose/prepare any engagement-specific logic.
        /// See documentation on RegisterForImageMessages and
        /// the default WebPopupHandler for an example of a supported method
        /// </summary>
        void Prepare(Dictionary<string, object> configuration);

        /// <summary>
        /// Method should only be called by the Messaging singleton
        /// </summary>
        void Show();

        /// <summary>
        /// Closes the popup. This should hide the content and clean up any resources.
        /// </summary>
        /// <remarks>
		/// This method is not supposed to call Destory() or similar methods. If necessary, this should
		/// be called in BeforeClose or AfterClose event.
		/// </remarks>
        void Close();
      
        /// <summary>
        /// Signal for the handler to process a Dismiss event.  Usually dismissed lets the user close
        /// the popup (e.g. by tapping an 'x')
        /// </summary>
        /// <param name="eventArgs"></param>
        void OnDismiss(PopupEventArgs eventArgs);
       
        /// <summary>
        /// Signal for the handler to process an Action event.  Usually an action is some kind of user interaction
        /// with the popup or the content inside it.
        /// </summary>
        /// <param name="eventArgs"></param>
        void OnAction(PopupEventArgs eventArgs);
    }

}
