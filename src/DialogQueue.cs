#define DEBUG_LEVEL_LOG

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows queued dialogs one at a time through a single shared DialogBox. The front of the queue is
/// always the dialog on screen, so it is only removed once its box closes.
/// </summary>
public class DialogQueue
{
    private DialogBox dialogBox;

    private Queue<DialogBoxConfig> dialogQueue = new Queue<DialogBoxConfig>();

    public DialogQueue(DialogBox box)
    {
        dialogBox = box;
        // Every close of the shared box advances the queue, so closes not started by this class
        // advance it too.
        dialogBox.Closed += OnBoxClosed;
    }

    public void Add(DialogBoxConfig config)
    {
        dialogQueue.Enqueue(config);

        // if there wasn't a dialog before, show this one. Otherwise wait
        // for the current dialog to close
        if (dialogQueue.Count == 1)
            DisplayNextDialog();
    }

    private void CloseBox(DialogBox box)
    {
        // Unhooked on each click because DisplayNextDialog hooks it again for every dialog;
        // without this the handler would stack up.
        box.Button1Clicked -= CloseBox;
        box.Close();
    }

    private void OnBoxClosed(DialogBox box)
    {
        if (dialogQueue.Count > 0)
        {
            // if there are still dialogs, pop at the front of the queue
            // which was just closed and show the next one
            DialogBoxConfig config = dialogQueue.Dequeue();
            // Compares references, so an equal but separate config object still fails.
            D.assert((object)config == (object)box.Configuration, "Something went wrong. The box popped off the queue wasn't the one that was just closed", true);

            DisplayNextDialog();
        }
    }

    private void DisplayNextDialog()
    {
        if (dialogQueue.Count > 0)
        {
            dialogBox.Button1Clicked += CloseBox;
            dialogBox.Init(dialogQueue.Peek());
            dialogBox.Show(true);
        }
    }
}
