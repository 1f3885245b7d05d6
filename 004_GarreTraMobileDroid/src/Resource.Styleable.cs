/*
 * Declares, in one multi-name statement, the public static int[] fields of the nested
 * Resource.Styleable class, which the resource designer's part of the partial class fills in. The
 * fields are mutable and start out null; each holds an array only once code in another part of the
 * partial class assigns it.
 */
namespace GarreTra.Mobile.Droid
{
    public partial class Resource
    {
        /// <summary>
        /// The styleable attribute arrays that Resource.Designer.cs fills in; the Android build declares them
        /// beside the designer, so they are declared here.
        /// </summary>
        public partial class Styleable
        {
            /// <summary>
            /// All parts of a partial class form one class, so a name here that another part also
            /// declares is a duplicate-member compile error, and removing a name that the designer
            /// assigns leaves that assignment with no field to target.
            /// </summary>
            public static int[]
                ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode,
                ActivityChooserView, AlertDialog, AnimatedStateListDrawableCompat,
                AnimatedStateListDrawableItem, AnimatedStateListDrawableTransition, AppBarLayout,
                AppBarLayoutStates, AppBarLayout_Layout, AppCompatImageView, AppCompatSeekBar,
                AppCompatTextHelper, AppCompatTextView, AppCompatTheme, AppDataSearch,
                AspectRatioFrameLayout, BottomAppBar, BottomNavigationView, BottomSheetBehavior_Layout,
                ButtonBarLayout, CardView, Chip, ChipGroup, CollapsingToolbarLayout,
                CollapsingToolbarLayout_Layout, ColorStateListItem, CompoundButton, CoordinatorLayout,
                CoordinatorLayout_Layout, Corpus, DefaultTimeBar, DesignTheme, DrawerArrowToggle,
                FeatureParam, FloatingActionButton, FloatingActionButton_Behavior_Layout, FlowLayout,
                FontFamily, FontFamilyFont, ForegroundLinearLayout, GlobalSearch, GlobalSearchCorpus,
                GlobalSearchSection, GradientColor, GradientColorItem, IMECorpus, LinearLayoutCompat,
                LinearLayoutCompat_Layout, ListPopupWindow, LoadingImageView, MaterialButton,
                MaterialCardView, MaterialComponentsTheme, MediaRouteButton, MenuGroup, MenuItem,
                MenuView, NavigationView, PlayerControlView, PlayerView, PopupWindow,
                PopupWindowBackgroundState, ProgressWheel, RecycleListView, RecyclerView,
                ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout, SearchView, Section,
                SectionFeature, SignInButton, Snackbar, SnackbarLayout, Spinner, StateListDrawable,
                StateListDrawableItem, SwitchCompat, TabItem, TabLayout, TextAppearance,
                TextInputLayout, ThemeEnforcement, Toolbar, View, ViewBackgroundHelper, ViewStubCompat;
        }
    }
}
