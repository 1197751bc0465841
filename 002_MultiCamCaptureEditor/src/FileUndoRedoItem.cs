/*
 * Undo step for a file action that changes no data itself. DoAction clears secondary actions,
 * moves SecondaryManager to a new FileUndoRedoItem and passes that item to DoActionEnd.
 */
namespace MultiCamCaptureEditor
{
    public class FileUndoRedoItem : BaseWithSecondaryManagerUndoRedoItem
    {
        public FileUndoRedoItem()
            : base(ActionType.FileAction)
        {
        }

        public override void DoAction()
        {
            FileUndoRedoItem newUndoItem = new FileUndoRedoItem();
            ClearSecondaryDoAction();
            newUndoItem.SecondaryManager = SecondaryManager;
            DoActionEnd(newUndoItem);
        }
    }
}
