using System;
using System.Windows.Forms;

namespace RaldeLia
{
    /// <summary>
    /// Keeps the application running while the main form stays hidden, and exits when that form is
    /// truly destroyed.
    /// </summary>
    class CustomApplicationContext : ApplicationContext
    {
        private DemoForm _mainForm;

        public CustomApplicationContext(DemoForm mainForm)
        {
            _mainForm = mainForm;
            if (_mainForm != null)
            {
                // Watches handle destruction instead of closing so a handle recreation does not
                // end the application.
                _mainForm.HandleDestroyed += new EventHandler(OnFormDestroy);

                // because the form's visible state is set to false
                // before this is called in the base class constructor,
                // Application does not see it as a visible form
                // and expects it to be hidden
                // the following ensures the form is not actually hidden
                _mainForm.Opacity = 0;
                // With opacity at zero the Show and Hide pair creates the form's handle without a
                // visible flash.
                _mainForm.Show();
                _mainForm.Hide();
                _mainForm.Opacity = 1;
            }
        }

        private void OnFormDestroy(object sender, EventArgs e)
        {
            // When the form is destroyed because it is just recreating
            // then start tracking the new form.
            // Otherwise, when the form is actually destroyed, just
            // exit the entire application.
            Form currentForm = sender as Form;
            if ((currentForm != null) && (!currentForm.RecreatingHandle))
            {
                // Unsubscribing first stops a second destruction from ending the context twice.
                currentForm.HandleDestroyed -= new EventHandler(OnFormDestroy);
                ExitThread();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // When the application context is disposed,
                // dispose things like the main form.
                // First clean up the main form itself.
                if ((_mainForm != null) && (!_mainForm.IsDisposed))
                {
                    _mainForm.Dispose();
                }
                // Clearing the reference keeps a repeated Dispose from touching the disposed form.
                _mainForm = null;
            }

            // Now do whatever it was planning to do, such as call
            // the sender's dispose method.
            base.Dispose(disposing);
        }
    }
}
