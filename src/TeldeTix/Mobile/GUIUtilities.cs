/*
 * Keeps one persistent MonoBehaviour that owns every dialog opened through MessageBox,
 * PromptDialog and AdvancedPromptDialog, sorted into one group per DialogWindowModalityClass. Each
 * open call wraps a dialog in a result object, appends it to its group and gives it an Index that
 * encodes group and position; the caller keeps that handle to read Value, change the title or
 * buttons, or Close the dialog. Unity's OnGUI renders the groups from the highest class down,
 * disabling input to lower groups while a higher one holds dialogs and, within a group, to dialogs
 * behind modal ones. A dialog leaves its group when its render reports it finished or when Close
 * raises the close event, after which its Index becomes -1 and its setters only log errors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace TeldeTix.Mobile
{
	public class GUIUtilities  : MonoBehaviour
	{		
		/// <summary>
		/// Index = group * maxResultsPerGroup + position, so each group owns its own band of Index
		/// values. With four classes this is int.MaxValue / 4 = 536870911; the third dialog in the
		/// Normal group (2) gets 2 * 536870911 + 2 = 1073741824. The open methods also cap each
		/// group's size at this value.
		/// </summary>
		private const int maxResultsPerGroup = int.MaxValue / (int)DialogWindowModalityClass.Count;
		
		/// <summary>
		/// The order matters: groups render from the highest value down, and the numeric value
		/// picks the group and its Index band. Count is not a class but the number of classes;
		/// passing it to an open method returns null.
		/// </summary>
		public enum DialogWindowModalityClass
		{
			Modeless,
			Low,
			Normal,
			High,
			
			Count
		}
		
		/// <summary>
		/// Caller-side handle to an open dialog. Value holds the outcome as last stored by the
		/// dialog's render; its private setter does nothing, so only subclasses write it, through
		/// result.
		/// </summary>
		public abstract class DialogWindowResultBase<T>
		{
			public abstract void Close();
			public abstract Rect ParentRect { get; set; }
			public abstract bool IsModal { get; }
			public abstract string Title { get; set; }
			public abstract int WindowID { get; }
			
			protected T result = default(T);
			public T Value
			{
				get
				{
					return result;
				}
				private set
				{
				}
			}
			
			protected DialogWindowResultBase()
			{
			}
		}
		
		/// <summary>
		/// Handle for dialogs whose buttons are set all at once from an array of titles.
		/// </summary>
		public abstract class DialogWindowResult<T> : DialogWindowResultBase<T>
		{
			public abstract void SetButtonsTitles(string[] buttonTitles);
			public abstract void SetButtonMaxHeight(float maxButtonHeight);
			
			protected DialogWindowResult()
			{
			}
		}
		
		/// <summary>
		/// Handle for dialogs whose buttons are added one at a time, each with its own list of
		/// options.
		/// </summary>
		public abstract class DialogWindowWithPopupsResult<T> : DialogWindowResultBase<T>
		{
			public abstract void AddButton(string title, string[] options);
			public abstract void SetButtonTitle(int buttonIndex, string title);
			public abstract void SetButtonMaxHeight(float maxButtonHeight);
			
			protected DialogWindowWithPopupsResult()
			{
			}
		}	
		
		
		/// <summary>
		/// Dialogs of one modality class. results keeps them in opening order, which matches each
		/// dialog's Index; renderQueue holds the same dialogs in drawing order, non-modal ones
		/// first and modal ones after them, so the last entry is the one that gets input when a
		/// modal dialog is present.
		/// </summary>
		private struct ResultGroup
		{
			public ResultGroup(DialogWindowModalityClass groupModalityClass)
			{
				modalityClass = groupModalityClass;
				results = new List<IPrivate>();
				renderQueue = new List<IPrivate>();
				// The renderQueue position where the modal block starts, which is also the number
				// of non-modal dialogs ahead of it. Zero also stands for a queue without modal
				// dialogs, so a queue of only modal ones is told apart by its last dialog.
				modalGUIStartIndex = 0;
			}
			
			/// <summary>
			/// Matches by reference, not by Equals, so two distinct results are never taken for
			/// each other.
			/// </summary>
			public bool Contains(IPrivate p)
			{
				for (int i = 0; i < results.Count; i ++)
				{
					if (object.ReferenceEquals(p, results[i]))
					{
						return true;
					}
				}
				return false;
			}
			
			public void Add(IPrivate p)
			{
				results.Add(p);
				// No modal block yet (start index zero and last entry not modal), so the new
				// dialog goes on the end and takes the top-most flag. A modal dialog added here
				// opens the block at its own position, e.g. after two non-modal dialogs it lands
				// at 2 and the start index becomes 2.
				if (modalGUIStartIndex == 0 && (renderQueue.Count == 0 || !renderQueue[renderQueue.Count - 1]._IsModal))
				{
					renderQueue.Add(p);
					if (p._IsModal)
					{
						modalGUIStartIndex = renderQueue.Count - 1;
					}
					p.IsTopMost = true;
					if (renderQueue.Count > 1)
					{
						renderQueue[renderQueue.Count - 2].IsTopMost = false;
					}
				}
				else if (p._IsModal)
				{									
					// A modal block already exists, so a new modal dialog joins its end and takes
					// the top-most flag from the previous last entry.
					renderQueue.Add(p);
					p.IsTopMost = true;
					if (renderQueue.Count > 1)
					{
						renderQueue[renderQueue.Count - 2].IsTopMost = false;
					}
				}
				else
				{
					// A non-modal dialog opened while a modal block exists goes just ahead of the
					// block, and the block's start moves one step on; top-most flags are left as
					// they are. Example: queue [A, M] with start 1 becomes [A, B, M] with start 2.
					renderQueue.Insert(modalGUIStartIndex, p);
					++modalGUIStartIndex;
				}
			}
			
			/// <summary>
			/// Detaches the dialog at a results position: its Index becomes -1, which makes its
			/// setters refuse changes, and each later dialog's Index drops by one so Index still
			/// equals band start plus position. Out-of-range positions, including -1 from
			/// RenderIndexToActualIndex, do nothing.
			/// </summary>
			public void RemoveAt(int index)
			{
				if (index >= 0 && index < results.Count)
				{
					results[index].Index = -1;
					results.RemoveAt(index);
					int c = results.Count;
					for (int i = 0; i < c; i ++)
					{
						IPrivate t = results[i];
						if (i >= index)
						{
							// Changing Index also moves the dialog's window ID through OnIndexSet.
							--t.Index;
						}
					}
					// Rebuilding the queue restores the non-modal-then-modal order and the
					// top-most flags after the removal.
					Rearrange();
				}
			}

			public int ResultCount
			{			
				get
				{
					return results.Count;
				}
				private set
				{
				}
			}

			/// <summary>
			/// Returns null for an out-of-range position instead of throwing.
			/// </summary>
			public IPrivate this[int index]
			{			
				get
				{
					IPrivate r = null;
					
					if (index >= 0 && index < results.Count)
					{
						r = results[index];
					}

					return r;
				}
				private set
				{
				}
			}

			/// <summary>
			/// Empties both lists and resets the start index, leaving the group as the constructor
			/// built it.
			/// </summary>
			public void Clear()
			{
				modalGUIStartIndex = 0;
				results.Clear();
				renderQueue.Clear();
			}
			
			/// <summary>
			/// Rebuilds renderQueue from results in two passes: non-modal dialogs in opening order,
			/// then modal ones. After the first pass the queue length is exactly where the modal
			/// block starts.
			/// </summary>
			private void Rearrange()
			{
				renderQueue.Clear();
				int c = results.Count;
				for (int i = 0; i < c; i ++)
				{
					IPrivate t = results[i];
					if (t._IsModal == false)
					{
						renderQueue.Add(t);
					}
				}
				modalGUIStartIndex = renderQueue.Count;
				if (modalGUIStartIndex > 0)
				{
					// The last non-modal dialog is top-most in the case with no modal block.
					renderQueue[modalGUIStartIndex - 1].IsTopMost = true;
				}
				for (int i = 0; i < c; i ++)
				{
					IPrivate t = results[i];
					if (t._IsModal)
					{					 
						renderQueue.Add(t);
					}
				}
				// No modal dialogs were added, so zero marks the plain queue.
				if (modalGUIStartIndex == renderQueue.Count)
				{
					modalGUIStartIndex = 0;
				}
				else if (modalGUIStartIndex > 0)
				{
					// Modal block after non-modal dialogs: the top-most flag moves from the last
					// non-modal dialog to the last modal one. Example: results [M1, A, M2] give
					// queue [A, M1, M2], start 1, and M2 top-most.
					renderQueue[modalGUIStartIndex - 1].IsTopMost = false;
					renderQueue[renderQueue.Count - 1].IsTopMost = true;
				}
				else
				{
					// Only modal dialogs: the start stays zero and the last one becomes top-most.
					renderQueue[renderQueue.Count - 1].IsTopMost = true;
				}
			}
			
			/// <summary>
			/// Draws each queued dialog for the current OnGUI event, restoring GUI.enabled after
			/// each one so a dialog's setting does not leak into the next. When GUI.enabled was
			/// already off on entry, because a higher group holds dialogs, every dialog here stays
			/// disabled.
			/// </summary>
			public void Render()
			{				
				int i = 0;
				bool oldGUIEnabled = GUI.enabled;
				
				while (i < renderQueue.Count)
				{
					// Dialogs ahead of a modal block get no input; when the queue has a modal
					// block only its last entry does; with no modal dialogs every dialog keeps
					// input.
					if (oldGUIEnabled)
					{
						if (i < modalGUIStartIndex)
						{
							GUI.enabled = false;
						}
						else if (modalGUIStartIndex > 0 || renderQueue[renderQueue.Count - 1]._IsModal)
						{
							GUI.enabled = (i == (renderQueue.Count - 1));
						}
					}
					
					bool r = renderQueue[i].OnGUI();
					GUI.enabled = oldGUIEnabled;
					// A dialog that reports it is finished is removed; the queue has been rebuilt
					// by then, so the loop starts over from 0 and draws the earlier dialogs again
					// in this event.
					if (!r)
					{
						RemoveAt(RenderIndexToActualIndex(i));
						i = 0;
					}
					else
					{
						i ++;
					}
				}
			}
			
			/// <summary>
			/// Maps a queue position to its results position by comparing Index values, which
			/// differ within a group. Returns -1 when nothing matches.
			/// </summary>
			private int RenderIndexToActualIndex(int index)
			{
				IPrivate t = renderQueue[index];
				int actual_index = -1;
				for (int i = 0; i < results.Count; i ++)
				{
					if (results[i].Index == t.Index)
					{
						actual_index = i;
					}
				}
				return actual_index;
			}

			/// <summary>
			/// True only when non-modal dialogs precede a modal block; a group holding only modal
			/// dialogs reports false here.
			/// </summary>
			public bool IsModal
			{			
				get
				{
					return modalGUIStartIndex > 0;
				}
				private set
				{
				}
			}
			
			public DialogWindowModalityClass ModalityClass
			{			
				get
				{
					return modalityClass;
				}
				private set
				{
				}
			}
			
			private DialogWindowModalityClass modalityClass;	
			private List<IPrivate> results;
			private int modalGUIStartIndex;
			private List<IPrivate> renderQueue;
		}
		/// <summary>
		/// One group per modality class, indexed by the class's numeric value.
		/// </summary>
		private ResultGroup[] resultGroups;
		/// <summary>
		/// True while any non-Modeless group holds a dialog; set at once by the open methods and on
		/// close, and recomputed in OnGUI.
		/// </summary>
		private bool isModal;
		/// <summary>
		/// The singleton component and its GameObject, shared across scene loads.
		/// </summary>
		private static GUIUtilities instance = null;
		private static GameObject instanceObject = null;
		/// <summary>
		/// Marks the singleton, so Awake does not destroy it.
		/// </summary>
		private bool isActiveInstance;
		
		/// <summary>
		/// Builds one empty group per class. The ref local writes into the array slot itself, since
		/// ResultGroup is a struct and changes to a copy would be lost.
		/// </summary>
		private GUIUtilities()
		{
			resultGroups = new ResultGroup[(int)DialogWindowModalityClass.Count];
			for (int i = 0; i < (int)DialogWindowModalityClass.Count; i ++)
			{
				ref ResultGroup rg = ref resultGroups[i];
				rg = new ResultGroup((DialogWindowModalityClass)i);
			}
		}
		
		/// <summary>
		/// Unity calls this for every GUI event. Groups render from High down to Modeless; once a
		/// group holds any dialog, GUI.enabled stays off for every lower group in this event.
		/// </summary>
		private void OnGUI()
		{
			Screen.GUI.LoadPixelMatrix();

			// nonEmptyGroups starts at 3, the count of non-Modeless groups, and drops once for
			// each of them found empty.
			int c = (int)DialogWindowModalityClass.Count - 1;
			int nonEmptyGroups = c;
			while (c >= 0)
			{
				resultGroups[c].Render();
				if (GUI.enabled)
				{
					GUI.enabled = (resultGroups[c].ResultCount <= 0);
				}
				if (resultGroups[c].ModalityClass != DialogWindowModalityClass.Modeless && resultGroups[c].ResultCount <= 0)
				{
					nonEmptyGroups --;
				}
				-- c;
			}
			// isModal changes only during the Layout event, so it keeps one value across the
			// Layout and Repaint of the same frame.
			if (Event.current.type == EventType.Layout)
			{
				isModal = nonEmptyGroups > 0;
			}
		}
		
		/// <summary>
		/// Instance is automatically created when accessed
		/// </summary>
		public static GUIUtilities Instance
		{
			get
			{
				// The first access creates a GameObject that survives scene loads and attaches the
				// component; AddComponent runs Awake, which registers it as the singleton too.
				if (instanceObject == null)
				{
					instanceObject = new GameObject ("GUIUtilities Instance");
					DontDestroyOnLoad(instanceObject);
					instance = instanceObject.AddComponent (typeof(GUIUtilities))
						as GUIUtilities;
					instance.isActiveInstance = true;
				}
			
				return instance;
			}
		}
		
		/// <summary>
		/// A component placed in a scene becomes the singleton if none exists yet. Any later one
		/// still has isActiveInstance false and removes its own GameObject.
		/// </summary>
		private void Awake()
		{
			if (instance == null)
			{
				instanceObject = gameObject;
				DontDestroyOnLoad(instanceObject);
				instance = this;
				isActiveInstance = true;
			}
			// If an instance of this object already exists, 
			// there's probably one in the level
			// so delete the current one:
			else if (!isActiveInstance)
			{
				Debug.Log("Destroying duplicated GUIUtilities object");
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Opens a button dialog in the given class's group and returns its handle, or null when
		/// modalityClass is Count or the group is full. Index is set after Add, so ResultCount - 1
		/// is the new dialog's position; setting it also gives the window its ID. The handler
		/// subscription is what lets Close remove the dialog.
		/// </summary>
		public DialogWindowResult<DialogWindow.ButtonType> MessageBox(
			string title, string message, DialogWindow.Type dialogType, DialogWindowModalityClass modalityClass, bool _isModal)
		{
			AdvancedDialogWindowResult r = null;
			int g = (int)modalityClass;
			if (modalityClass != DialogWindowModalityClass.Count && resultGroups[g].ResultCount < maxResultsPerGroup)
			{
				r = new AdvancedDialogWindowResult(title, message, modalityClass, dialogType, isModal: _isModal);
				resultGroups[g].Add(r);
				((IPrivate)r).Index = g * maxResultsPerGroup + resultGroups[g].ResultCount - 1;
				r.ForceDialogWindowCloseHandler += OnForceDialogWindowClose;
				// isModal is raised at once instead of waiting for the next Layout event.
				if (modalityClass != DialogWindowModalityClass.Modeless)
				{
					isModal = true;
				}
			}
			return r;
		}

		/// <summary>
		/// Reached through a result's Close. Recovers the position as Index minus the group's band
		/// start and removes only if the result there is this same sender, so a detached result
		/// (Index -1) or one with class Count does nothing.
		/// </summary>
		private void OnForceDialogWindowClose(IPrivate sender)
		{
			int g = (int)sender.ModalityClass;
			if (g >= 0 && g < resultGroups.Length)
			{
				int i = (int)(sender.Index - g * maxResultsPerGroup);
				if (i >= 0 && i < resultGroups[g].ResultCount && object.ReferenceEquals(resultGroups[g][i], sender))
				{
					resultGroups[g].RemoveAt(i);
					DetermineIfModal();
				}
			}
		}
		
		public bool IsModal
		{			
			get
			{
				return isModal;
			}
			private set
			{
			}
		}		
		
		/// <summary>
		/// Drops every dialog in all groups and clears the modal flag.
		/// </summary>
		public void Reset()
		{
			isModal = false;
			for (int i = 0; i < (int)DialogWindowModalityClass.Count; i ++)
			{
				resultGroups[i].Clear();
			}
		}
		
		/// <summary>
		/// Same flow as MessageBox, for a prompt whose Value becomes the value of the pressed
		/// button, -1 until then.
		/// </summary>
		public DialogWindowResult<int> PromptDialog(
			string title, string message, DialogWindowModalityClass modalityClass, bool _isModal)
		{
			AdvancedPromptDialogResult r = null;
			int g = (int)modalityClass;
			if (modalityClass != DialogWindowModalityClass.Count && resultGroups[g].ResultCount < maxResultsPerGroup)
			{
				r = new AdvancedPromptDialogResult(title, message, modalityClass, isModal: _isModal);
				resultGroups[g].Add(r);
				((IPrivate)r).Index = g * maxResultsPerGroup + resultGroups[g].ResultCount - 1;
				r.ForceDialogWindowCloseHandler += OnForceDialogWindowClose;
				if (modalityClass != DialogWindowModalityClass.Modeless)
				{
					isModal = true;
				}
			}
			return r;
		}
		
		/// <summary>
		/// Same flow for a prompt with option popups; Value pairs the button value with the chosen
		/// option, both -1 until then.
		/// </summary>
		public DialogWindowWithPopupsResult<Util.Pair<int, int>> AdvancedPromptDialog(
			string title, string message, DialogWindowModalityClass modalityClass, bool _isModal)
		{
			AdvancedPromptDialogResultWithPopups r = null;
			int g = (int)modalityClass;
			if (modalityClass != DialogWindowModalityClass.Count && resultGroups[g].ResultCount < maxResultsPerGroup)
			{
				r = new AdvancedPromptDialogResultWithPopups(title, message, modalityClass, isModal: _isModal);
				resultGroups[g].Add(r);
				((IPrivate)r).Index = g * maxResultsPerGroup + resultGroups[g].ResultCount - 1;
				r.ForceDialogWindowCloseHandler += OnForceDialogWindowClose;
				if (modalityClass != DialogWindowModalityClass.Modeless)
				{
					isModal = true;
				}
			}
			return r;
		}
		
		/// <summary>
		/// Recomputes isModal from the groups' contents right after a removal, without waiting for
		/// OnGUI.
		/// </summary>
		private void DetermineIfModal()
		{
			isModal = false;
			for (int i = 0; i < (int)DialogWindowModalityClass.Count; i ++)
			{
				if (resultGroups[i].ModalityClass != DialogWindowModalityClass.Modeless && resultGroups[i].ResultCount > 0)
				{
					isModal = true;
					break;
				}
			}
		}
		
		/// <summary>
		/// Looks for the handle in every group by reference; null, or a handle not made by this
		/// class, gives false. A closed dialog is no longer found.
		/// </summary>
		public bool Contains<T>(DialogWindowResultBase<T> dwrb)
		{
			if (dwrb == null)
			{
				return false;
			}
			IPrivate p = dwrb as IPrivate;
			if (p == null)
			{
				return false;
			}
			for (int i = 0; i < resultGroups.Length; i ++)
			{
				if (resultGroups[i].Contains(p))
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// What ResultGroup needs from each dialog: draw it and report whether it stays open, plus
		/// its Index, class, modality and top-most flag.
		/// </summary>
		private interface IPrivate
		{
			bool OnGUI();
			int Index { get; set; }
			DialogWindowModalityClass ModalityClass { get; }
			bool _IsModal { get; }
			bool IsTopMost { get; set; }
		}
		
		/// <summary>
		/// Dialog window that can be moved to the front on request and draws under a window ID set
		/// from outside.
		/// </summary>
		private class CustomDialogWindow : DialogWindow
		{			
			public CustomDialogWindow()
			: base()
			{
			}		
			
			/// <summary>
			/// Setting IsFront also arms a one-time bring-to-front and focus for the next window
			/// draw.
			/// </summary>
			public bool IsFront
			{
				get
				{
					return bringToFront;
				}
				set
				{
					bringToFront = value;
					bringToFrontAndFocus = value;
				}
			}
			
			/// <summary>
			/// Returns Unknown while hidden or while no button is pressed; after a press the window
			/// hides itself, so later calls return Unknown.
			/// </summary>
			public override ButtonType GUIWindow()
			{
				if (!show)
				{
					return ButtonType.Unknown;
				}
				// Layout is put off until the first draw after it becomes needed.
				if (needsLayout)
				{
					this.Layout();
					needsLayout = false;
				}

				GUI.depth = 100;
				
				windowRect = GUI.Window(actualWindowID, windowRect, WindowFunc, title.LocalizedValue, windowStyle);

				if (pressedButton != ButtonType.Unknown)
				{
					show = false;
				}
				return pressedButton;
			}

			/// <summary>
			/// For CustomButtons dialogs the base Init runs with isModal holding the opposite of
			/// _isModal, and the field is set to _isModal afterwards. Both front flags are cleared,
			/// so callers that re-Init an open window save IsFront first and restore it after.
			/// </summary>
			public new void Init(Rect _mainRect, string _title, string _message, bool _isModal, Type _dialogType)
			{
				if (_dialogType == Type.CustomButtons)
				{
					isModal = !_isModal;
				}
				base.Init(_mainRect, _title, _message, _isModal, _dialogType);
				if (_dialogType == Type.CustomButtons)
				{
					isModal = _isModal;
				}
				bringToFront = false;
				bringToFrontAndFocus = false;
			}
			
			public int WindowID
			{
				get
				{
					return actualWindowID;
				}
				set
				{
					actualWindowID = value;
				}
			}
			
			protected override void WindowFunc(int id)
			{
				// The front request is carried out once, inside the window function, then cleared.
				if (bringToFrontAndFocus)
				{
					GUI.BringWindowToFront(id);
					GUI.FocusWindow(id);
					bringToFrontAndFocus = false;
				}
				base.WindowFunc(id);
			}
			
			protected bool bringToFrontAndFocus;
			protected int actualWindowID = -1;
		}

		/// <summary>
		/// Prompt dialog with the same one-time front and focus request, carried out before each
		/// window draw.
		/// </summary>
		private class CustomPromptDialog : AdvancedPromptDialog
		{
			public CustomPromptDialog()
			: base()
			{
			}

			public int WindowID
			{
				get
				{
					return windowID;
				}
				set
				{
					windowID = value;
				}
			}

			protected override void OnWindowPreRender ()
			{
				if (bringToFrontAndFocus)
				{
					GUI.BringWindowToFront(windowID);
					GUI.FocusWindow(windowID);
					bringToFrontAndFocus = false;
				}
				base.OnWindowPreRender();
			}
			
			public bool IsFront
			{
				get
				{
					return bringToFront;
				}
				set
				{
					bringToFront = value;
					bringToFrontAndFocus = value;
				}
			}

			protected bool bringToFrontAndFocus;
			protected bool bringToFront;
		}

		/// <summary>
		/// Links a button dialog's public handle to the IPrivate members its group uses. Index
		/// starts at -1, meaning not in a group; while it is -1 the subclasses' setters log errors
		/// instead of changing the window.
		/// </summary>
		private abstract class ExtendedDialogWindowResult<T> : DialogWindowResult<T>, IPrivate
		{
			/// <summary>
			/// Added to Index to form the window ID, e.g. Index 3 gives ID 13.
			/// </summary>
			protected const int windowIDOffset = 10;//for somewhat safety
			
			public delegate void OnForceDialogWindowCloseDelegate(IPrivate sender);
			public event OnForceDialogWindowCloseDelegate ForceDialogWindowCloseHandler;
			
			protected abstract bool IsTopMost { get; set; }
			
			protected abstract bool Render();
			
			protected abstract void OnIndexSet();
			
			DialogWindowModalityClass IPrivate.ModalityClass
			{
				get
				{
					return modalityClass;
				}
			}
			
			bool IPrivate._IsModal
			{
				get
				{
					return this.IsModal;
				}
			}
			
			int IPrivate.Index
			{
				get
				{
					return index;
				}
				set
				{
					// Only an actual change calls OnIndexSet, so assigning the same Index again
					// does not touch the window.
					if (index != value)
					{
						index = value;
						OnIndexSet();
					}
				}
			}
			
			bool IPrivate.IsTopMost
			{
				get
				{
					return IsTopMost;
				}
				set
				{
					IsTopMost = value;
				}
			}
			
			bool IPrivate.OnGUI()
			{
				return Render();
			}
			
			/// <summary>
			/// Close does not hide the window itself; it asks the manager, which removes the dialog
			/// from its group and sets its Index to -1. With no subscriber nothing happens.
			/// </summary>
			public override void Close()
			{
				if (ForceDialogWindowCloseHandler != null)
				{
					ForceDialogWindowCloseHandler(this);
				}
			}
			
			protected int index = -1;
			protected Rect parentRect = new Rect(0f, 0f, 0f, 0f);
			/// <summary>
			/// Count stands for no class until a constructor sets the real one.
			/// </summary>
			protected DialogWindowModalityClass modalityClass = DialogWindowModalityClass.Count;
		}
		
		/// <summary>
		/// Same link as ExtendedDialogWindowResult, for dialogs whose buttons carry option popups.
		/// </summary>
		private abstract class ExtendedDialogWindowWithPopupsResult<T> : DialogWindowWithPopupsResult<T>, IPrivate
		{
			protected const int windowIDOffset = 10;//for somewhat safety
			
			public delegate void OnForceDialogWindowCloseDelegate(IPrivate sender);
			public event OnForceDialogWindowCloseDelegate ForceDialogWindowCloseHandler;
			
			protected abstract bool IsTopMost { get; set; }
			
			protected abstract bool Render();

			protected abstract void OnIndexSet();
			
			DialogWindowModalityClass IPrivate.ModalityClass
			{
				get
				{
					return modalityClass;
				}
			}
			
			bool IPrivate._IsModal
			{
				get
				{
					return this.IsModal;
				}
			}
			
			int IPrivate.Index
			{
				get
				{
					return index;
				}
				set
				{
					if (index != value)
					{
						index = value;
						OnIndexSet();
					}
				}
			}
			
			bool IPrivate.IsTopMost
			{
				get
				{
					return IsTopMost;
				}
				set
				{
					IsTopMost = value;
				}
			}
			
			bool IPrivate.OnGUI()
			{
				return Render();
			}
			
			public override void Close()
			{
				if (ForceDialogWindowCloseHandler != null)
				{
					ForceDialogWindowCloseHandler(this);
				}
			}
			
			protected int index = -1;
			protected Rect parentRect = new Rect(0f, 0f, 0f, 0f);
			protected DialogWindowModalityClass modalityClass = DialogWindowModalityClass.Count;
		}
		
		/// <summary>
		/// Wraps a CustomDialogWindow; Value is the button that closed it.
		/// </summary>
		private class AdvancedDialogWindowResult : ExtendedDialogWindowResult<DialogWindow.ButtonType>
		{
			protected CustomDialogWindow dlgWindow;
			
			/// <summary>
			/// The window is built and shown at once, sized against the full screen.
			/// </summary>
			public AdvancedDialogWindowResult(string title, string message, DialogWindowModalityClass _modalityClass, DialogWindow.Type dialogType, bool isModal)
			{				
				modalityClass = _modalityClass;
				result = DialogWindow.ButtonType.Unknown;
				dlgWindow = new CustomDialogWindow();
				parentRect = new Rect(0f, 0f, Screen.Width, Screen.Height);
				dlgWindow.Init(parentRect, title, message, isModal, dialogType);
				dlgWindow.Build();
				dlgWindow.ShowWindow(true);
			}

			public override void SetButtonMaxHeight(float maxButtonHeight)
			{
			}
			
			/// <summary>
			/// Rebuilds the window with its current title, message, modality and type plus 1 to 4
			/// button titles, keeping its front flag.
			/// </summary>
			public override void SetButtonsTitles(string[] buttonTitles)
			{
				if (index >= 0)
				{
					if (buttonTitles != null)
					{
						if (buttonTitles.Length >= 1 && buttonTitles.Length <= 4)
						{
							bool wasFront = dlgWindow.IsFront;
							dlgWindow.Init(parentRect, dlgWindow.Title, dlgWindow.Message, dlgWindow.IsModal, dlgWindow.DialogType);
							// SetButtonsText gets exactly as many titles as were given.
							if (buttonTitles.Length == 4)
							{
								dlgWindow.SetButtonsText(buttonTitles[0], buttonTitles[1], buttonTitles[2], buttonTitles[3]);
							}
							else if (buttonTitles.Length == 3)
							{
								dlgWindow.SetButtonsText(buttonTitles[0], buttonTitles[1], buttonTitles[2]);
							}
							else if (buttonTitles.Length == 2)
							{
								dlgWindow.SetButtonsText(buttonTitles[0], buttonTitles[1]);
							}
							else
							{
								dlgWindow.SetButtonsText(buttonTitles[0]);
							}
							dlgWindow.Build();
							dlgWindow.ShowWindow(true);
							dlgWindow.IsFront = wasFront;
						}
						else
						{
							Debug.LogError("There must be at least 1 title in the array but no more than 4!");
						}
					}
					else
					{
						Debug.LogError("Null reference!");
					}
				}
				else
				{
					Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
				}
			}
			
			public override Rect ParentRect
			{
				get
				{
					return parentRect;
				}
				set
				{
					if (index >= 0)
					{
						// Rebuild only when a whole-pixel part changes: moving x from 100.2 to
						// 100.7 keeps floor 100 and does nothing, while 100.7 to 101.1 rebuilds.
						if (Mathf.FloorToInt(value.x) != Mathf.FloorToInt(parentRect.x) ||
							Mathf.FloorToInt(value.y) != Mathf.FloorToInt(parentRect.y) ||
							Mathf.FloorToInt(value.width) != Mathf.FloorToInt(parentRect.width) ||
							Mathf.FloorToInt(value.height) != Mathf.FloorToInt(parentRect.height))
						{
							parentRect = value; 
							bool wasFront = dlgWindow.IsFront;
							dlgWindow.Init(parentRect, dlgWindow.Title, dlgWindow.Message, dlgWindow.IsModal, dlgWindow.DialogType);
							dlgWindow.Build();
							dlgWindow.IsFront = wasFront;
						}
					}
					else
					{
						Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
					}
				}
			}
			
			public override string Title
			{			
				get
				{
					return (dlgWindow == null) ? string.Empty : dlgWindow.Title;
				}
				set
				{
					if (index >= 0)
					{
						bool wasFront = dlgWindow.IsFront;
						dlgWindow.Init(parentRect, value, dlgWindow.Message, dlgWindow.IsModal, dlgWindow.DialogType);
						dlgWindow.Build();
						dlgWindow.IsFront = wasFront;
					}
					else
					{
						Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
					}
				}
			}
			
			/// <summary>
			/// Keeps the group drawing this dialog while no button is pressed; the first press
			/// stores the button in Value and returns false.
			/// </summary>
			protected override bool Render()
			{
				result = dlgWindow.GUIWindow();
				return result == DialogWindow.ButtonType.Unknown;
			}
			
			public override bool IsModal
			{
				get
				{
					return dlgWindow.IsModal;
				}
			}
			
			protected override void OnIndexSet()
			{
				dlgWindow.WindowID = windowIDOffset + index;
			}
			
			protected override bool IsTopMost
			{
				get
				{
					return dlgWindow.IsFront;
				}
				set
				{
					dlgWindow.IsFront = value;
				}
			}
			
			/// <summary>
			/// -1 while the window is not shown.
			/// </summary>
			public override int WindowID	
			{
				get
				{
					if (dlgWindow != null && dlgWindow.IsShown())
					{
						return dlgWindow.WindowID;
					}
					return -1;
				}		
			}			
		}
		
		/// <summary>
		/// Wraps a CustomPromptDialog whose buttons carry int values; Value is the value of the
		/// pressed button.
		/// </summary>
		private class AdvancedPromptDialogResult : ExtendedDialogWindowResult<int>
		{
			public AdvancedPromptDialogResult(string title, string message, DialogWindowModalityClass _modalityClass, bool isModal)
			{
				result = -1;
				modalityClass = _modalityClass;
				dlgWindow = new CustomPromptDialog();
				parentRect = new Rect(0f, 0f, Screen.Width, Screen.Height);
				dlgWindow.Title = title;
				dlgWindow.Text = message;
				dlgWindow.Visible = true;
				dlgWindow.Modal = isModal;	
			}

			public override void SetButtonMaxHeight(float maxButtonHeight)
			{
				if (index >= 0)
				{		
					dlgWindow.MaxButtonHeight = maxButtonHeight;
				}
				else
				{
					Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
				}
			}
			
			/// <summary>
			/// Replaces all buttons; each gets its array position as value, so pressing the second
			/// title yields Value 1. An empty array leaves no buttons.
			/// </summary>
			public override void SetButtonsTitles(string[] buttonTitles)
			{
				if (index >= 0)
				{
					if (buttonTitles != null)
					{
						dlgWindow.RemoveAllButtons();
						for (int i = 0; i < buttonTitles.Length; i ++)
						{
							dlgWindow.AddButton<int>(buttonTitles[i], i);							
						}
					}
					else
					{
						Debug.LogError("Null reference!");
					}
				}
				else
				{
					Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
				}
			}
			
			public override Rect ParentRect
			{
				get
				{
					return parentRect;
				}
				set
				{
					if (index >= 0)
					{
					parentRect = value; 
					}
					else
					{
						Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
					}
				}
			}
			
			/// <summary>
			/// A non-null render result means a button was pressed: its value goes into Value and
			/// the dialog reports itself finished.
			/// </summary>
			protected override bool Render()
			{
				object r = dlgWindow.Render();
				bool proceedRender = true;
				if (r != null)
				{
					result = (int)r;
					proceedRender = false;
				}
				return proceedRender;
			}
			
			public override string Title
			{			
				get
				{
					return (dlgWindow == null) ? string.Empty : dlgWindow.Title;
				}
				set
				{
					if (index >= 0)
					{
						dlgWindow.Title = value;
					}
					else
					{
						Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
					}
				}
			}
			
			public override bool IsModal
			{
				get
				{
					return dlgWindow.Modal;
				}
			}
			
			protected override void OnIndexSet()
			{
				dlgWindow.WindowID = windowIDOffset + index;
			}
			
			protected override bool IsTopMost
			{
				get
				{
					return dlgWindow.IsFront;
				}
				set
				{
					dlgWindow.IsFront = value;
				}
			}

			public override int WindowID
			{
				get
				{
					if (dlgWindow != null && dlgWindow.Visible)
					{
						return dlgWindow.WindowID;
					}
					return -1;
				}		
			}			
				
			protected CustomPromptDialog dlgWindow;
		}
		
		/// <summary>
		/// Prompt whose buttons may offer options; Value.First is the button value and Value.Second
		/// the chosen option index.
		/// </summary>
		private class AdvancedPromptDialogResultWithPopups : ExtendedDialogWindowWithPopupsResult<Util.Pair<int, int>>
		{			
			public AdvancedPromptDialogResultWithPopups(string title, string message, DialogWindowModalityClass _modalityClass, bool isModal)
			{
				modalityClass = _modalityClass;
				result = new Util.Pair<int, int>(-1, -1);
				dlgWindow = new CustomPromptDialog();
				parentRect = new Rect(0f, 0f, Screen.Width, Screen.Height);
				dlgWindow.Title = title;
				dlgWindow.Text = message;
				dlgWindow.Visible = true;
				dlgWindow.Modal = isModal;	
			}

			/// <summary>
			/// buttonCount numbers buttons in the order they are added, starting at 0, and that
			/// number is the value returned when the button is pressed.
			/// </summary>
			public override void AddButton(string title, string[] options)
			{
				if (index >= 0)
				{				
					dlgWindow.AddButton(title, options, buttonCount);
					buttonCount ++;
				}
				else
				{
					Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
				}
			}
			
			public override void SetButtonTitle(int buttonIndex, string title)
			{
				if (index >= 0)
				{				
					dlgWindow.SetButtonTitle(buttonIndex, title);
				}
				else
				{
					Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
				}
			}
			
			public override void SetButtonMaxHeight(float maxButtonHeight)
			{
				if (index >= 0)
				{		
					dlgWindow.MaxButtonHeight = maxButtonHeight;
				}
				else
				{
					Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
				}
			}
			
			public override Rect ParentRect
			{
				get
				{
					return parentRect;
				}
				set
				{
					if (index >= 0)
					{
						parentRect = value; 
					}
					else
					{
						Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
					}
				}
			}
			
			protected override bool Render()
			{
				object r = dlgWindow.Render();
				bool proceedRender = true;
				if (r != null)
				{
					result.First = (int)r;
					result.Second = dlgWindow.SelectedOptionIndex; 
					// A button without options leaves Second negative and closes the dialog. A
					// chosen option keeps it open, so the caller reads the choice and closes it.
					proceedRender = result.Second >= 0;
				}
				return proceedRender;
			}
			
			public override bool IsModal
			{
				get
				{
					return dlgWindow.Modal;
				}
			}
			
			public override string Title
			{			
				get
				{
					return (dlgWindow == null) ? string.Empty : dlgWindow.Title;
				}
				set
				{
					if (index >= 0)
					{
						dlgWindow.Title = value;
					}
					else
					{
						Debug.LogError("Attempting to modify the dialog window that is no longer actual!");
					}
				}
			}
			
			protected override void OnIndexSet()
			{
				dlgWindow.WindowID = windowIDOffset + index;
			}
			
			protected override bool IsTopMost
			{
				get
				{
					return dlgWindow.IsFront;
				}
				set
				{
					dlgWindow.IsFront = value;
				}
			}
			
			public override int WindowID
			{
				get
				{
					if (dlgWindow != null && dlgWindow.Visible)
					{
						return dlgWindow.WindowID;
					}
					return -1;
				}		
			}
			
			protected CustomPromptDialog dlgWindow;
			protected int buttonCount = 0;
		}
	}
}
