/*
 * Shows the signed-in user's personal notes and lets them add, edit and delete notes through a
 * single text editor. Each time the view appears, and after each save or confirmed delete,
 * RefreshNotesList counts the user's notes, clears the list and reloads the newest ones from the
 * repository. ActiveNote holds the editor text and SelectedNote marks the note being edited.
 * EditNoteAction sets the two together, and a save or delete resets them together. Deleting goes
 * through DeleteNoteInteraction, so the view must answer a confirmation before anything is
 * removed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Ralvolix.Core.Data;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.Validation;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Ralvolix.Core.ViewModels.PersonalNotes
{
    public class PersonalNotesViewModel : BaseNavigationViewModel
    {
        private readonly ILogger<PersonalNotesViewModel> _logger;
        private readonly IRepository<PersonalNote> _noteRepository;
        private readonly ISessionService _sessionService;

        #region ViewProperties  - COMMAND INTERACTIONS

        public System.Windows.Input.ICommand BackCommand { get; }
        public System.Windows.Input.ICommand SaveNoteCommand { get; }
        public IMvxCommand<PersonalNote> EditNoteCommand { get; }
        public IMvxAsyncCommand<PersonalNote> DeleteNoteCommand { get; }
        public IMvxCommand ClearSelectedNoteCommand { get; }
        
        /// <summary>
        /// The view subscribes to this interaction, shows the confirmation and calls the request's
        /// ConfirmCallback with the user's answer.
        /// </summary>
        private MvxInteraction<BaseConfirmAction> _deleteNoteInteraction = new MvxInteraction<BaseConfirmAction>();
        public IMvxInteraction<BaseConfirmAction> DeleteNoteInteraction => _deleteNoteInteraction;
        #endregion

        public PersonalNotesViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IRepository<PersonalNote> noteRepository,
            ISessionService sessionService)
            : base(logFactory, navigationService)
        {
            _noteRepository = noteRepository;
            _sessionService = sessionService;
            _logger = logFactory.CreateLogger<PersonalNotesViewModel>();

            BackCommand = new AsyncCommand(async () =>
                await NavigationService.Close(this)
            );
            SaveNoteCommand = new AsyncCommand(async () =>
                await SaveNoteAction()
            );
            DeleteNoteCommand = new MvxAsyncCommand<PersonalNote>(
                async (note) =>
                    await DeleteNoteAction(note)
            );
            EditNoteCommand = new MvxCommand<PersonalNote>(
                (note) =>
                    EditNoteAction(note)
            );
            ClearSelectedNoteCommand = new MvxCommand(ClearSelectedNoteAction);

            Notes = new ObservableCollection<PersonalNote>();
            // SaveNoteAction checks this rule through IsValid before it stores anything.
            ActiveNote = new ValidatableObject<string>();
            ActiveNote.Validations.Add(new NotNullStringValidationRule());
        }
        #region ViewProperties

        private ObservableCollection<PersonalNote> _notes;

        public ObservableCollection<PersonalNote> Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }
        /// <summary>
        /// This also works as a busy flag, because SaveNoteAction returns at once while it is true.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private ValidatableObject<string> _activeNote;

        public ValidatableObject<string> ActiveNote
        {
            get => _activeNote;
            set => SetProperty(ref _activeNote, value);
        }

        /// <summary>
        /// This is non-null while an existing note is being edited; SaveNoteAction then deletes
        /// that note and inserts the editor text as a new one.
        /// </summary>
        private PersonalNote _selectedNote;

        public PersonalNote SelectedNote
        {
            get => _selectedNote;
            set => SetProperty(ref _selectedNote, value);
        }

        private bool _hasNotes;

        public bool HasNotes
        {
            get => _hasNotes;
            set => SetProperty(ref _hasNotes, value);
        }

        private int _totalNotesCount;

        private int TotalNotesCount
        {
            get => _totalNotesCount;
            set
            {
                SetProperty(ref _totalNotesCount, value);
            }
        }
        #endregion

        #region Lifecycle
        private System.Threading.CancellationTokenSource _ctsLoad;
        private MvxNotifyTask _loadNotesNotifyTask;
        public MvxNotifyTask LoadNotesNotifyTask
        {
            get => _loadNotesNotifyTask;
            set => SetProperty(ref _loadNotesNotifyTask, value);
        }

        /// <summary>
        /// This runs on every appearance, so coming back to the page reloads the list from the
        /// repository.
        /// </summary>
        public async override void ViewAppearing()
        {
            base.ViewAppearing();
            await RefreshNotesList();
        }

        /// <summary>
        /// The count comes first so that HasNotes is set before the list is rebuilt; a cancelled or
        /// failed count is logged and the method returns with the current list untouched.
        /// </summary>
        async Task RefreshNotesList()
        {
            _ctsLoad = new System.Threading.CancellationTokenSource();
            // The spinner shows early only for an empty list, so an existing list stays visible
            // while the count runs.
            if (Notes.Count == 0)
            {
                IsLoading = true;
            }
            int count;
            try
            {
                count = await LoadTotalNotesCount();
                HasNotes = (count != 0);
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("ViewAppearing LoadTotalNotesCount Canceled");
                return;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ViewAppearing LoadTotalNotesCount Error");
                return;
            }
            IsLoading = true;
            // Clearing before LoadNotes makes its Skip(Notes.Count) zero, so each refresh starts
            // again from the newest note.
            Notes.Clear();
            TotalNotesCount = count;
            // Wrapping the load in MvxNotifyTask sends its exceptions to OnLoadNotesException
            // instead of throwing them here.
            LoadNotesNotifyTask = MvxNotifyTask.Create(LoadNotes(), OnLoadNotesException);
            await LoadNotesNotifyTask.TaskCompleted;
            IsLoading = false;
        }

        /// <summary>
        /// It deselects only when the editor is empty, so a note whose text is still in the editor
        /// stays selected and the next save still replaces it.
        /// </summary>
        public void ClearSelectedNoteAction()
        {
            if (SelectedNote != null
                && string.IsNullOrEmpty(ActiveNote.Value))
            {
                SelectedNote = null;
            }
        }

        private void OnLoadNotesException(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                _logger.LogWarning("LoadNotesTask Canceled");
            }
            else
            {
                _logger.LogError(exception, "LoadNotesTask Error");
            }
        }

        /// <summary>
        /// The count runs on a worker thread and uses the same session-user filter as LoadNotes.
        /// </summary>
        async Task<int> LoadTotalNotesCount()
        {
            return await Task.Run(() =>
                _noteRepository.AsQueryable()
                    .Where(x => x.UserId.Equals(_sessionService.UserData.Id))
                    .CountAsync()
            );
        }


        /// <summary>
        /// This loads one page of at most 15 notes for the session user, newest Date first; with 4
        /// notes already shown it would skip those 4 and take the next 15.
        /// </summary>
        private async Task LoadNotes()
        {
            var query = _noteRepository.AsQueryable()
                .Where(x => x.UserId.Equals(_sessionService.UserData.Id))
                .OrderByDescending(x => x.Date);
            query = query.Skip(Notes.Count).Take(15);
            System.Collections.Generic.List<PersonalNote>? notes = null;
            // The query runs on a worker thread so the UI thread is not blocked while the notes
            // are read.
            await Task.Run(async () => notes = await query.ToListAsync());
            // The results are posted to the main thread because Notes is bound to the view; the
            // post is not awaited, so this task can finish before the items reach Notes.
            MainThread.BeginInvokeOnMainThread(() => notes.ForEach(Notes.Add));
        }
        #endregion
        /// <summary>
        /// IsLoading stops a second save from starting while one is running, and it is reset at the
        /// end whether or not the text passed validation.
        /// </summary>
        async Task SaveNoteAction()
        {
            if (IsLoading)
                return;
            IsLoading = true;
            ActiveNote.Validate();
            if (ActiveNote.IsValid)
            {
                // An edit is done as a delete plus an insert, so an edited note gets a new Date
                // and moves to the top of the list.
                if (SelectedNote != null)
                {
                    await _noteRepository.DeleteAsync(SelectedNote);
                }
                PersonalNote newNote = new()
                {
                    Date = DateTime.UtcNow,
                    Note = ActiveNote.Value,
                    UserId = _sessionService.UserData.Id
                };
                await _noteRepository.InsertAsync(newNote);
                // The editor and selection are cleared before the refresh, which leaves the page
                // ready for a new note.
                ActiveNote.Value = string.Empty;
                SelectedNote = null;
                await RefreshNotesList();
            }
            IsLoading = false;
        }

        /// <summary>
        /// This copies the note's text into the editor and selects the note, so the next save
        /// replaces it.
        /// </summary>
        void EditNoteAction(PersonalNote note)
        {
            ActiveNote.Value = note.Note;
            SelectedNote = note;
        }

        /// <summary>
        /// It builds a confirmation request from localized texts and raises it; nothing is deleted
        /// until the view calls ConfirmCallback with true.
        /// </summary>
        async Task DeleteNoteAction(PersonalNote note)
        {
            string? title = TextSource.GetText("DeleteConfirmationTitle");
            string? message = TextSource.GetText("DeleteConfirmationMsg");
            string? confirm = TextSource.GetText("DeleteConfirm");
            string? cancel = TextSource.GetText("DeleteCancel");
            BaseConfirmAction? request = new BaseConfirmAction()
            {
                ConfirmCallback = async ok =>
                {
                    if (ok)
                    {
                        await _noteRepository.DeleteAsync(note);
                        // The editor and selection are cleared even when a different note was
                        // being edited.
                        ActiveNote.Value = string.Empty;
                        SelectedNote = null;
                        await RefreshNotesList();
                    }
                },
                Title = title,
                Message = message,
                Confirm = confirm,
                Cancel = cancel
            };
            _deleteNoteInteraction.Raise(request);
        }
    }
}
