/*
 * Drives a page for building a whiteboard template made of up to three parts (head, middle, tail),
 * each backed by one template page and shown as one of the first three items in PartListBox. Open
 * loads or creates the template and configures the whiteboard control.
 * WhiteboardControl_OnWhiteboardInited then binds the template to the whiteboard and reads back
 * which parts exist. The three _has flags and the part list visibility are kept in step with every
 * page creation and deletion. Save and Go back both end by raising CompleteTemplate, releasing the
 * template managers and uninitializing the whiteboard, with _template set to null.
 */
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.RecordPlay;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Pages.Whiteboard
{
	/// <summary>
	/// WhiteboardTemplateBuilder.xaml 的交互逻辑
	/// </summary>
	public partial class WhiteboardTemplateBuilder
	{
		private DradarelWhiteboardTemplate _template;
		/// <summary>
		/// Mirrors whether the template has a head page; the three flags are passed to the add-part
		/// popup and are refreshed from the template after initialization.
		/// </summary>
		private bool _hasHead;
		private bool _hasMid;
		private bool _hasTail;
		private TemplatePartAddPop _templatePartAddPop;
		private BackgroundPatternControl _backgroundPatternControl;
		private ShapeSelectControl _shapeSelectControl;

        public WhiteboardTemplateBuilder()
		{
			InitializeComponent();
		}

		private void OnGoback( object sender , RoutedEventArgs e )
		{
			whiteboardControl.Uninitialize();
			// Clearing _template makes the null guards in later handlers return early, and the
			// event is raised with null so listeners get no template.
			_template = null;
			OnCompleteTemplate( null );

			App.ReleaseSystemTemplateManager();
			App.ReleaseUserTemplateManager();
        }

		/// <summary>
		/// A null template starts a new unnamed user template with only a head page. The loading
		/// overlay and disabled state set here stay until WhiteboardControl_OnWhiteboardInited
		/// clears them, or until the catch block below does.
		/// </summary>
		public void Open( DradarelWhiteboardTemplate template )
		{
			try
			{
                LoadingWaiting.Visibility = Visibility.Visible;

				// Only the head item is shown at first; the inited handler shows the real set once
				// the template reports its pages.
				ShowHeadPart( true );
				ShowMidPart( false );
				ShowTailPart( false );

				IsEnabled = false;
				if( template == null )
				{
					_template = App.UserTemplateManager().CreateItem( string.Empty );
					_template.CreatePage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead );
				}
				else
				{
					_template = template;
				}

				whiteboardControl.Config();
			}
			catch( Exception e )
			{
				LogHelper.WriteException( e );
				LoadingWaiting.Visibility = Visibility.Collapsed;
				IsEnabled = true;
				ToastMessage( "打开模板出现异常。" );
			}
		}

		private void ShowHeadPart( bool visible )
		{
			ShowPart( 0 , visible );
		}

		private void ShowMidPart( bool visible )
		{
			ShowPart( 1 , visible );
		}

		private void ShowTailPart( bool visible )
		{
			ShowPart( 2 , visible );
		}

		/// <summary>
		/// Index 0, 1 and 2 map to head, middle and tail, so the first three PartListBox items must
		/// be ListBoxItem containers.
		/// </summary>
		private void ShowPart( int index , bool visible )
		{
			( ( PartListBox.Items[ index ] ) as ListBoxItem ).Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void OnSave( object sender , RoutedEventArgs e )
		{
			if( _template == null )
			{
				return;
			}
			// Finishes any image still being edited so that it is part of the page content before
			// Save writes the template.
			whiteboardControl.EndEditImage( DradarelFixedPos.DradarelFixedPosNone, true );
		    
			// A non-zero return is an error code, shown in the toast; the page stays open with the
			// template intact.
			int ret = _template.Save();
			if( ret != 0 )
			{
				ToastMessage( string.Format( "模板保存失败：{0}" , ret ) );
				return;
			}
			// The template is added to the user manager only after a successful save, and before
			// the managers are released below.
			App.UserTemplateManager().Append( _template );

			OnCompleteTemplate( _template );

			App.ReleaseSystemTemplateManager();
			App.ReleaseUserTemplateManager();
			
			whiteboardControl.Uninitialize();

			_template = null;
		}

		public event CompleteTemplateEventHandle CompleteTemplate;
		protected virtual void OnCompleteTemplate( DradarelWhiteboardTemplate template )
		{
			var handler = CompleteTemplate;
			if( handler != null )
			{
				handler( template );
			}
		}

		private void OnSaveAs( object sender , RoutedEventArgs e )
		{
		}

		private void OnAddTemplatePart( object sender , RoutedEventArgs e )
		{
			whiteboardControl.EndEditImage( DradarelFixedPos.DradarelFixedPosNone, true );
			TemplatePartAddPop().Show( _hasHead , _hasMid , _hasTail );
		}

		/// <summary>
		/// Creates the popup once and reuses it, so the AddTemplatePart handler is subscribed only
		/// once.
		/// </summary>
		private TemplatePartAddPop TemplatePartAddPop()
		{
			if( _templatePartAddPop != null )
			{
				return _templatePartAddPop;
			}
			_templatePartAddPop = new TemplatePartAddPop
			                      {
				                      StaysOpen = false ,
				                      PlacementTarget = AddPartButton ,
				                      Placement = System.Windows.Controls.Primitives.PlacementMode.Top ,
				                      HorizontalOffset = 0 ,
			                      };
			_templatePartAddPop.AddTemplatePart += _templatePartAddPop_AddTemplatePart;
			return _templatePartAddPop;
		}

		private void _templatePartAddPop_AddTemplatePart( DradarelWhiteboardPageType type )
		{
			// If CreatePage fails, the flags and visibility stay unchanged, so the popup still
			// offers that part.
			int ret = _template.CreatePage( type );
			if( ret != 0 )
			{
				ToastMessage( "创建模板页失败" );
				return;
			}

			switch( type )
			{
				case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead:
					_hasHead = true;
					ShowHeadPart( true );
					break;
				case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid:
					_hasMid = true;
					ShowMidPart( true );
					break;
				case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail:
					_hasTail = true;
					ShowTailPart( true );
					break;
			}
		}

		private void ToastMessage( string msg )
		{
			VeldaRel.Common.Toaster.Toast( msg );
		}

		private void OnDeleteTemplatePart( object sender , RoutedEventArgs e )
		{
			whiteboardControl.EndEditImage( DradarelFixedPos.DradarelFixedPosNone, true );

			// A SelectedIndex outside 0 to 2 (for example -1 with nothing selected) matches no
			// case, so nothing is deleted and no toast is shown.
			int index = PartListBox.SelectedIndex;
			string error = string.Empty;
			switch( index )
			{
				case 0:
					if( _template.DeletePage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead ) != 0 )
					{
						error = "删除片头失败";
					}
					else
					{
						_hasHead = false;
						ShowHeadPart( false );
					}
					break;
				case 1:
					if( _template.DeletePage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid ) != 0 )
					{
						error = "删除片中失败";
					}
					else
					{
						_hasMid = false;
						ShowMidPart( false );
					}
					break;
				case 2:
					if( _template.DeletePage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail ) != 0 )
					{
						error = "删除片尾失败";
					}
					else
					{
						_hasTail = false;
						ShowTailPart( false );
					}
					break;
			}
			// Only a failed DeletePage sets error, and it leads to one generic toast.
			if( !string.IsNullOrWhiteSpace( error ) )
			{
				ToastMessage( "删除模板页失败" );
			}
		}

		private void PartListBox_OnSelectionChanged( object sender , SelectionChangedEventArgs e )
		{
			if( _template == null )
			{
				return;
			}
			whiteboardControl.EndEditImage( DradarelFixedPos.DradarelFixedPosNone, true );

			// As with deletion, -1 leaves ret at 0, so no page switch happens and no toast is
			// shown.
			int index = PartListBox.SelectedIndex;
			int ret = 0;
			switch( index )
			{
				case 0:
					ret = _template.SwitchPage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead );
					break;
				case 1:
					ret = _template.SwitchPage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid );
					break;
				case 2:
					ret = _template.SwitchPage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail );
					break;
			}

			if( ret != 0 )
			{
				ToastMessage( "切换模板页失败" );
			}
		}

		private void BackgroundPatternControl_OnBackgroundPatternChanged( BackgroundPattern pattern )
		{
			// A null pattern only closes the picker and leaves the current background.
			if( pattern != null )
			{
				whiteboardControl.SetBackgroundPattern( pattern );
			}
			HideBackgroundPatternControl();
		}

		private void WhiteboardControl_OnNotifyBackgrounVisible()
		{
			ShowBackgroundPatternControl();
			_backgroundPatternControl.Init();
		}

		private void WhiteboardControl_OnNotifyShapeSelectVisible( WhiteboardInfo info )
		{
			ShowShapeSelectControl();
			_shapeSelectControl.Show( info, WhiteboardMode.Template );
		}

		/// <summary>
		/// The picker is created on demand and added to the shared view container;
		/// HideBackgroundPatternControl removes it, unsubscribes and nulls the field, so each
		/// opening gets a new instance.
		/// </summary>
		private void ShowBackgroundPatternControl()
		{
			if( _backgroundPatternControl == null )
			{
				_backgroundPatternControl = new BackgroundPatternControl();
				_backgroundPatternControl.BackgroundPatternChanged += BackgroundPatternControl_OnBackgroundPatternChanged;
				App.ViewContainer().Add( _backgroundPatternControl );
			}
		}

		private void HideBackgroundPatternControl()
		{
			if( _backgroundPatternControl != null )
			{
				App.ViewContainer().Remove( _backgroundPatternControl );
				_backgroundPatternControl.BackgroundPatternChanged -= BackgroundPatternControl_OnBackgroundPatternChanged;
				_backgroundPatternControl = null;
			}
		}

		/// <summary>
		/// Follows the same create-on-show and discard-on-hide pattern as the background picker.
		/// </summary>
		private void ShowShapeSelectControl()
		{
			if( _shapeSelectControl == null )
			{
				_shapeSelectControl = new ShapeSelectControl();
				_shapeSelectControl.InsertShape += ShapeSelectControl_OnInsertShape;
				App.ViewContainer().Add( _shapeSelectControl );
			}
		}

		private void HideShapeSelectControl()
		{
			if( _shapeSelectControl != null )
			{
				App.ViewContainer().Remove( _shapeSelectControl );
				_shapeSelectControl.InsertShape -= ShapeSelectControl_OnInsertShape;
				_shapeSelectControl = null;
			}
		}

		private void ShapeSelectControl_OnInsertShape( Business.ViewModel.WhiteboardShape shape )
		{
			if( shape != null )
			{
				whiteboardControl.InsertShape( shape );
			}
			HideShapeSelectControl();
		}

		private int WhiteboardControl_OnWhiteboardPageIndexChanged( int index )
		{
			if( _template == null )
				return 0;

	    
			// Syncs the list selection to the template's current page type. Changing SelectedIndex
			// raises PartListBox_OnSelectionChanged, which then switches to that same page.
			switch( _template.GetCurrentPageType() )
			{
				case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead:
					PartListBox.SelectedIndex = 0;
					break;
				case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid:
					PartListBox.SelectedIndex = 1;
					break;
				case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail:
					PartListBox.SelectedIndex = 2;
					break;
			}

			return 0;
		}

		private int WhiteboardControl_OnWhiteboardPageCountChanged( int count )
		{
			// A template holds at most three parts, and deletion must leave at least one. For
			// example, count 1 enables only Add, count 3 enables only Delete, and count 2 enables
			// both.
			AddPartButton.IsEnabled = count < 3;
			DeletePartButton.IsEnabled = count > 1;
			return 0;
		}

		private void WhiteboardControl_OnWhiteboardInited( bool suc , string msg )
		{
		    LoadingWaiting.Visibility = Visibility.Collapsed;
			IsEnabled = true;
			if( !suc )
			{
				// When initialization fails, the whiteboard is torn down but _template is kept.
				whiteboardControl.Uninitialize();
				ToastMessage( "白板创建失败。" + msg );
			}
			else
			{
				// Links the template to the whiteboard directory manager and to the now-created
				// whiteboard through their pointers. The HasPage queries below depend on this.
				_template.Init( App.WhiteboardDirectoryManager().Ptr() , whiteboardControl.Whiteboard.Ptr() );

				_hasHead = _template.HasPage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead );
				_hasMid = _template.HasPage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid );
				_hasTail = _template.HasPage( DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail );
				ShowHeadPart( _hasHead );
ShowMidPart( _hasMid );
ShowTailPart( _hasTail );
				IsEnabled = true;
			}
		}

		private void OnExportTemplate( object sender , RoutedEventArgs e )
		{
			// An empty or whitespace path means the dialog was cancelled, so nothing is saved.
			string exportPath = FileFilterDialog.ExportTemplate( "导出模板" , "模板文件|*.wtl" );
			if( string.IsNullOrWhiteSpace( exportPath ) )
			{
				return;
			}
			if( _template == null )
			{
				return;
			}
			// The template is saved first, so the exported .wtl file is written from current
			// content. The export stops if this save returns a non-zero code.
			int ret = _template.Save();
			if( ret != 0 )
			{
				ToastMessage( string.Format( "模板导出失败，原因保存失败：{0}" , ret ) );
				return;
			}
			ret = _template.SaveAs( exportPath );
			if( ret != 0 )
			{
				ToastMessage( string.Format( "模板导出失败:{0}。" , ret ) );
			}
            else
                ToastMessage("模板导出成功。");
		}
	}
}
