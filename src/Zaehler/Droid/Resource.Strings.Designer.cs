#pragma warning disable 1591

namespace Zaehler.Droid {
	
	
	public partial class Resource {
		
		public partial class String {
			
			public const int abbAddMeterReading_Label = 2131624141;
			
			public const int abbAddMeterVersion_Label = 2131624142;
			
			public const int abbExport_Label = 2131624143;
			
			public const int abbImportReadings_Label = 2131624145;
			
			public const int abbImport_Text = 2131624144;
			
			public const int abbMeterReplacement_Label = 2131624146;
			
			public const int abbRelatedItems_Label = 2131624147;
			
			public const int abbReports_Label = 2131624148;
			
			public const int abc_action_bar_home_description = 2131624149;
			
			public const int abc_action_bar_up_description = 2131624150;
			
			public const int abc_action_menu_overflow_description = 2131624151;
			
			public const int abc_action_mode_done = 2131624152;
			
			public const int abc_activitychooserview_choose_application = 2131624154;
			
			public const int abc_activity_chooser_view_see_all = 2131624153;
			
			public const int abc_capital_off = 2131624155;
			
			public const int abc_capital_on = 2131624156;
			
			public const int abc_menu_alt_shortcut_label = 2131624157;
			
			public const int abc_menu_ctrl_shortcut_label = 2131624158;
			
			public const int abc_menu_delete_shortcut_label = 2131624159;
			
			public const int abc_menu_enter_shortcut_label = 2131624160;
			
			public const int abc_menu_function_shortcut_label = 2131624161;
			
			public const int abc_menu_meta_shortcut_label = 2131624162;
			
			public const int abc_menu_shift_shortcut_label = 2131624163;
			
			public const int abc_menu_space_shortcut_label = 2131624164;
			
			public const int abc_menu_sym_shortcut_label = 2131624165;
			
			public const int abc_prepend_shortcut_label = 2131624166;
			
			public const int abc_search_hint = 2131624167;
			
			public const int abc_searchview_description_clear = 2131624168;
			
			public const int abc_searchview_description_query = 2131624169;
			
			public const int abc_searchview_description_search = 2131624170;
			
			public const int abc_searchview_description_submit = 2131624171;
			
			public const int abc_searchview_description_voice = 2131624172;
			
			public const int abc_shareactionprovider_share_with = 2131624173;
			
			public const int abc_shareactionprovider_share_with_application = 2131624174;
			
			public const int abc_toolbar_collapse_description = 2131624175;
			
			public const int AppName = 2131623936;
			
			public const int app_name = 2131624176;
			
			public const int appbar_scrolling_view_behavior = 2131624177;
			
			public const int bottom_sheet_behavior = 2131624178;
			
			public const int bottomsheet_action_expand_halfway = 2131624179;
			
			public const int character_counter_content_description = 2131624180;
			
			public const int character_counter_overflowed_content_description = 2131624181;
			
			public const int character_counter_pattern = 2131624182;
			
			public const int chip_text = 2131624183;
			
			public const int chkCountDesc_Content = 2131624184;
			
			public const int clear_text_end_icon_content_description = 2131624185;
			
			public const int copy_toast_msg = 2131624186;
			
			public const int error_icon_content_description = 2131624187;
			
			public const int exposed_dropdown_menu_content_description = 2131624188;
			
			public const int fab_transformation_scrim_behavior = 2131624189;
			
			public const int fab_transformation_sheet_behavior = 2131624190;
			
			public const int fallback_menu_item_copy_link = 2131624191;
			
			public const int fallback_menu_item_open_in_browser = 2131624192;
			
			public const int fallback_menu_item_share_link = 2131624193;
			
			public const int hello = 2131624194;
			
			public const int hide_bottom_view_on_scroll_behavior = 2131624195;
			
			public const int icon_content_description = 2131624196;
			
			public const int InitialExampleGroupTitle = 2131623937;
			
			public const int InitialExampleMeterCategory = 2131623938;
			
			public const int InitialExampleMeterTitle = 2131623939;
			
			public const int item_view_role_description = 2131624197;
			
			public const int lblCalculationType_Text = 2131624198;
			
			public const int lblChangeToLastMonthCaption_Text = 2131624199;
			
			public const int lblChangeToLastYearsMonthCaption_Text = 2131624200;
			
			public const int lblChartSeriesType_Text = 2131624201;
			
			public const int lblColMeterQuantity_Text = 2131624202;
			
			public const int lblColReadingTime_Text = 2131624203;
			
			public const int lblConsumption_Short_Text = 2131624205;
			
			public const int lblConsumption_Text = 2131624204;
			
			public const int lblCountDirection_Text = 2131624206;
			
			public const int lblCreatedTime_Text = 2131624207;
			
			public const int lblCsvSeparator_Text = 2131624208;
			
			public const int lblDescription_Text = 2131624209;
			
			public const int lblFlashlight_Text = 2131624210;
			
			public const int lblGroupName_Text = 2131624211;
			
			public const int lblInstallTime_Text = 2131624212;
			
			public const int lblMeter_Text = 2131624213;
			
			public const int lblMeter1_Id_Add_Text = 2131624215;
			
			public const int lblMeter1_Id_Text = 2131624214;
			
			public const int lblMeter2_Id_Text = 2131624216;
			
			public const int lblMeterGroup_Text = 2131624217;
			
			public const int lblMeterName_Text = 2131624218;
			
			public const int lblMeterNr_Text = 2131624219;
			
			public const int lblMeterQuantity_Short_Text = 2131624221;
			
			public const int lblMeterQuantity_Text = 2131624220;
			
			public const int lblMeterReading_Text = 2131624222;
			
			public const int lblMeterReadings_Text = 2131624223;
			
			public const int lblMeterType_Text = 2131624224;
			
			public const int lblMeterVersions_Text = 2131624225;
			
			public const int lblMonth_Text = 2131624226;
			
			public const int lblNoStatisticData_Text = 2131624227;
			
			public const int lblReadingTime_Text = 2131624228;
			
			public const int lblRelatedGroup_Text = 2131624229;
			
			public const int lblRelatedItems_Text = 2131624230;
			
			public const int lblRowsFrom_Text = 2131624231;
			
			public const int lblRowsTo_Text = 2131624232;
			
			public const int lblStartQuantity_Text = 2131624233;
			
			public const int lblTZ_Text = 2131624234;
			
			public const int lblVersionNr_Short_Text = 2131624236;
			
			public const int lblVersionNr_Text = 2131624235;
			
			public const int library_name = 2131624237;
			
			public const int LitAddGroup = 2131623940;
			
			public const int LitAddMeter = 2131623941;
			
			public const int LitAddRelation = 2131623942;
			
			public const int LitBarChart = 2131623943;
			
			public const int LitCalculationTypeQuotient = 2131623944;
			
			public const int LitCalculationTypeSum = 2131623945;
			
			public const int LitColumnChart = 2131623946;
			
			public const int LitCountAsc = 2131623947;
			
			public const int LitCountBidirectional = 2131623948;
			
			public const int LitCountDesc = 2131623949;
			
			public const int LitLineChart = 2131623950;
			
			public const int LitListNewGroup = 2131623951;
			
			public const int LitListNewMeterType = 2131623952;
			
			public const int LitRelations = 2131623953;
			
			public const int LitResult = 2131623954;
			
			public const int LitStatistic12MonthsFrom = 2131623955;
			
			public const int LitStatisticAllYears = 2131623956;
			
			public const int LitStatisticLast12Months = 2131623957;
			
			public const int LitStatisticList = 2131623958;
			
			public const int LitStatisticMonth = 2131623959;
			
			public const int LitStatisticYear = 2131623960;
			
			public const int LitStatisticYears = 2131623961;
			
			public const int LitStatisticYearsFrom = 2131623962;
			
			public const int material_clock_display_divider = 2131624238;
			
			public const int material_clock_toggle_content_description = 2131624239;
			
			public const int material_hour_selection = 2131624240;
			
			public const int material_hour_suffix = 2131624241;
			
			public const int material_minute_selection = 2131624242;
			
			public const int material_minute_suffix = 2131624243;
			
			public const int material_slider_range_end = 2131624244;
			
			public const int material_slider_range_start = 2131624245;
			
			public const int material_timepicker_am = 2131624246;
			
			public const int material_timepicker_clock_mode_description = 2131624247;
			
			public const int material_timepicker_hour = 2131624248;
			
			public const int material_timepicker_minute = 2131624249;
			
			public const int material_timepicker_pm = 2131624250;
			
			public const int material_timepicker_select_time = 2131624251;
			
			public const int material_timepicker_text_input_mode_description = 2131624252;
			
			public const int mr_button_content_description = 2131624253;
			
			public const int mr_cast_button_connected = 2131624254;
			
			public const int mr_cast_button_connecting = 2131624255;
			
			public const int mr_cast_button_disconnected = 2131624256;
			
			public const int mr_cast_dialog_title_view_placeholder = 2131624257;
			
			public const int mr_chooser_searching = 2131624258;
			
			public const int mr_chooser_title = 2131624259;
			
			public const int mr_controller_album_art = 2131624260;
			
			public const int mr_controller_casting_screen = 2131624261;
			
			public const int mr_controller_close_description = 2131624262;
			
			public const int mr_controller_collapse_group = 2131624263;
			
			public const int mr_controller_disconnect = 2131624264;
			
			public const int mr_controller_expand_group = 2131624265;
			
			public const int mr_controller_no_info_available = 2131624266;
			
			public const int mr_controller_no_media_selected = 2131624267;
			
			public const int mr_controller_pause = 2131624268;
			
			public const int mr_controller_play = 2131624269;
			
			public const int mr_controller_stop = 2131624270;
			
			public const int mr_controller_stop_casting = 2131624271;
			
			public const int mr_controller_volume_slider = 2131624272;
			
			public const int mr_dialog_default_group_name = 2131624273;
			
			public const int mr_dialog_groupable_header = 2131624274;
			
			public const int mr_dialog_transferable_header = 2131624275;
			
			public const int mr_system_route_name = 2131624276;
			
			public const int mr_user_route_category_name = 2131624277;
			
			public const int MsgAskForDeleteMeterGroup = 2131623963;
			
			public const int MsgAskForDeleteMeterGroup_Command1 = 2131623964;
			
			public const int MsgAskForDeleteMeterGroup_Command2 = 2131623965;
			
			public const int MsgAskForDeleteMeterMaster = 2131623966;
			
			public const int MsgAskForDeleteMeterMaster_Command1 = 2131623967;
			
			public const int MsgAskForDeleteMeterMaster_Command2 = 2131623968;
			
			public const int MsgAskForDeleteMeterReading = 2131623969;
			
			public const int MsgAskForDeleteMeterReading_Command1 = 2131623970;
			
			public const int MsgAskForDeleteMeterReading_Command2 = 2131623971;
			
			public const int MsgAskForDeleteMeterVersion = 2131623972;
			
			public const int MsgAskForDeleteMeterVersion_Command1 = 2131623973;
			
			public const int MsgAskForDeleteMeterVersion_Command2 = 2131623974;
			
			public const int MsgAskForImportReadings = 2131623975;
			
			public const int MsgAskForImportReadings_Command1 = 2131623976;
			
			public const int MsgAskForImportReadings_Command2 = 2131623977;
			
			public const int MsgTrial_iReadingsCnt = 2131623978;
			
			public const int MsgTrial_iReadingsCnt_Command1 = 2131623979;
			
			public const int MsgTrial_iReadingsCnt_Command2 = 2131623980;
			
			public const int MsgTrial_iReadingsCnt_Title = 2131623981;
			
			public const int MsgWarningColumnSeparatorMissing = 2131623982;
			
			public const int MsgWarningColumnWithMeterQuantityInvalid = 2131623983;
			
			public const int MsgWarningColumnWithMeterQuantityMissing = 2131623984;
			
			public const int MsgWarningColumnWithReadingTimeMissing = 2131623985;
			
			public const int MsgWarningGroupNameExists = 2131623986;
			
			public const int MsgWarningGroupNameExists_Title = 2131623987;
			
			public const int MsgWarningGroupNameMissing = 2131623988;
			
			public const int MsgWarningImportLastRowBeforeFirstRow = 2131623989;
			
			public const int MsgWarningInstallTimeAfterFirstReadingTime = 2131623990;
			
			public const int MsgWarningInstallTimeAfterNextVersionInstallTime = 2131623991;
			
			public const int MsgWarningInstallTimeBeforeLastVersionInstallTime = 2131623992;
			
			public const int MsgWarningInstallTimeBeforeLastVersionReadingTime = 2131623993;
			
			public const int MsgWarningMeterMissing = 2131623994;
			
			public const int MsgWarningMeterNameMissing = 2131623995;
			
			public const int MsgWarningMeterQuantityLessThanNext = 2131623996;
			
			public const int MsgWarningMeterQuantityLessThanPrevious = 2131623997;
			
			public const int MsgWarningMeterQuantityLessThanStart = 2131623998;
			
			public const int MsgWarningMeterQuantityMissing = 2131623999;
			
			public const int MsgWarningMeterQuantityMoreThanNext = 2131624000;
			
			public const int MsgWarningMeterQuantityMoreThanPrevious = 2131624001;
			
			public const int MsgWarningMeterQuantityMoreThanStart = 2131624002;
			
			public const int MsgWarningMeterTypeMissing = 2131624003;
			
			public const int MsgWarningPdfChartNotInLandscapeMode = 2131624004;
			
			public const int MsgWarningReadingDuplicate = 2131624005;
			
			public const int MsgWarningReadingTimeAfterVersionChange = 2131624006;
			
			public const int MsgWarningReadingTimeBeforeInstallTime = 2131624007;
			
			public const int MsgWarningStartQuantityLessThanReadingQuantity = 2131624008;
			
			public const int MsgWarningStartQuantityMoreThanReadingQuantity = 2131624009;
			
			public const int mtrl_badge_numberless_content_description = 2131624278;
			
			public const int mtrl_chip_close_icon_content_description = 2131624279;
			
			public const int mtrl_exceed_max_badge_number_content_description = 2131624280;
			
			public const int mtrl_exceed_max_badge_number_suffix = 2131624281;
			
			public const int mtrl_picker_a11y_next_month = 2131624282;
			
			public const int mtrl_picker_a11y_prev_month = 2131624283;
			
			public const int mtrl_picker_announce_current_selection = 2131624284;
			
			public const int mtrl_picker_cancel = 2131624285;
			
			public const int mtrl_picker_confirm = 2131624286;
			
			public const int mtrl_picker_date_header_selected = 2131624287;
			
			public const int mtrl_picker_date_header_title = 2131624288;
			
			public const int mtrl_picker_date_header_unselected = 2131624289;
			
			public const int mtrl_picker_day_of_week_column_header = 2131624290;
			
			public const int mtrl_picker_invalid_format = 2131624291;
			
			public const int mtrl_picker_invalid_format_example = 2131624292;
			
			public const int mtrl_picker_invalid_format_use = 2131624293;
			
			public const int mtrl_picker_invalid_range = 2131624294;
			
			public const int mtrl_picker_navigate_to_year_description = 2131624295;
			
			public const int mtrl_picker_out_of_range = 2131624296;
			
			public const int mtrl_picker_range_header_only_end_selected = 2131624297;
			
			public const int mtrl_picker_range_header_only_start_selected = 2131624298;
			
			public const int mtrl_picker_range_header_selected = 2131624299;
			
			public const int mtrl_picker_range_header_title = 2131624300;
			
			public const int mtrl_picker_range_header_unselected = 2131624301;
			
			public const int mtrl_picker_save = 2131624302;
			
			public const int mtrl_picker_text_input_date_hint = 2131624303;
			
			public const int mtrl_picker_text_input_date_range_end_hint = 2131624304;
			
			public const int mtrl_picker_text_input_date_range_start_hint = 2131624305;
			
			public const int mtrl_picker_text_input_day_abbr = 2131624306;
			
			public const int mtrl_picker_text_input_month_abbr = 2131624307;
			
			public const int mtrl_picker_text_input_year_abbr = 2131624308;
			
			public const int mtrl_picker_toggle_to_calendar_input_mode = 2131624309;
			
			public const int mtrl_picker_toggle_to_day_selection = 2131624310;
			
			public const int mtrl_picker_toggle_to_text_input_mode = 2131624311;
			
			public const int mtrl_picker_toggle_to_year_selection = 2131624312;
			
			public const int optAutoSave_Header = 2131624313;
			
			public const int optAutoSave_OffContent = 2131624314;
			
			public const int optAutoSave_OnContent = 2131624315;
			
			public const int optAutoSave_ToolTip = 2131624316;
			
			public const int overflow_tab_title = 2131624317;
			
			public const int password_toggle_content_description = 2131624318;
			
			public const int path_password_eye = 2131624319;
			
			public const int path_password_eye_mask_strike_through = 2131624320;
			
			public const int path_password_eye_mask_visible = 2131624321;
			
			public const int path_password_strike_through = 2131624322;
			
			public const int PivotItemHeader_BackupDateien_Header = 2131624010;
			
			public const int PivotItemHeader_Versionen_Header = 2131624011;
			
			public const int PivotItemHeader_Zaehler_Header = 2131624012;
			
			public const int PivotItemHeader_Zaehlerablesungen_Header = 2131624013;
			
			public const int PivotItemHeader_Zaehlerbild_Header = 2131624014;
			
			public const int ResourceFlowDirection = 2131624015;
			
			public const int ResourceLanguage = 2131624016;
			
			public const int SampleProperty = 2131624140;
			
			public const int search_menu_title = 2131624323;
			
			public const int status_bar_notification_info_overflow = 2131624324;
			
			public const int SYS_abbAdd_Label = 2131624088;
			
			public const int SYS_abbAssignPDF_Label = 2131624089;
			
			public const int SYS_abbAssignPDF_ToolTip = 2131624090;
			
			public const int SYS_abbBuyFullVersion_Label = 2131624091;
			
			public const int SYS_abbCancel_Label = 2131624092;
			
			public const int SYS_abbCancel_ToolTip = 2131624093;
			
			public const int SYS_abbCopy_Label = 2131624094;
			
			public const int SYS_abbCopy_ToolTip = 2131624095;
			
			public const int SYS_abbCreatePDF_Label = 2131624096;
			
			public const int SYS_abbCreatePDF_ToolTip = 2131624097;
			
			public const int SYS_abbDelete_Label = 2131624098;
			
			public const int SYS_abbDelete_ToolTip = 2131624099;
			
			public const int SYS_abbDeleteImage_Label = 2131624100;
			
			public const int SYS_abbDown_Label = 2131624101;
			
			public const int SYS_abbEdit_Label = 2131624102;
			
			public const int SYS_abbEdit_ToolTip = 2131624103;
			
			public const int SYS_abbInfo_Label = 2131624104;
			
			public const int SYS_abbLoadBackup_Label = 2131624105;
			
			public const int SYS_abbLoadImage_Label = 2131624106;
			
			public const int SYS_abbOpenPDF_Label = 2131624107;
			
			public const int SYS_abbOpenPDF_ToolTip = 2131624108;
			
			public const int SYS_abbRemove_ToolTip = 2131624109;
			
			public const int SYS_abbRemoveFromList_Label = 2131624110;
			
			public const int SYS_abbRemoveFromList_ToolTip = 2131624111;
			
			public const int SYS_abbSave_Label = 2131624112;
			
			public const int SYS_abbSave_ToolTip = 2131624113;
			
			public const int SYS_abbSaveBackup_Label = 2131624114;
			
			public const int SYS_abbSearch_Label = 2131624115;
			
			public const int SYS_abbSendErrorLog_Label = 2131624116;
			
			public const int SYS_abbSendErrorLog_ToolTip = 2131624117;
			
			public const int SYS_abbSettings_Label = 2131624118;
			
			public const int SYS_abbShow_Label = 2131624119;
			
			public const int SYS_abbSortAsc_Label = 2131624120;
			
			public const int SYS_abbSortDesc_Label = 2131624121;
			
			public const int SYS_abbUp_Label = 2131624122;
			
			public const int SYS_cmdAdd_ToolTip = 2131624123;
			
			public const int SYS_cmdAppReview_Content = 2131624124;
			
			public const int SYS_cmdCleanDatabase_Content = 2131624125;
			
			public const int SYS_cmdInfo_ToolTip = 2131624126;
			
			public const int SYS_cmdPrint_Content = 2131624127;
			
			public const int SYS_lblExportFileOneDrive_Text = 2131624128;
			
			public const int SYS_lblLoadBackup_Text = 2131624129;
			
			public const int SYS_lblNoSearchResults_Text = 2131624130;
			
			public const int SYS_lblRemove_Text = 2131624131;
			
			public const int SYS_lblSaveBackup_Text = 2131624132;
			
			public const int SYS_lblSelectFromAlbum_Text = 2131624133;
			
			public const int SYS_lblTakePicture_Text = 2131624134;
			
			public const int SYS_lblTitle_Text = 2131624135;
			
			public const int SYS_LitAdd = 2131624017;
			
			public const int SYS_LitAddSomething = 2131624018;
			
			public const int SYS_LitBackupFileNotFound = 2131624019;
			
			public const int SYS_LitBackupInProgress = 2131624020;
			
			public const int SYS_LitBackupUploadToOneDrive = 2131624021;
			
			public const int SYS_LitBuyFullVersion = 2131624022;
			
			public const int SYS_LitConnectingToOneDrive = 2131624023;
			
			public const int SYS_LitCsvFiles = 2131624024;
			
			public const int SYS_LitData = 2131624025;
			
			public const int SYS_LitDelete = 2131624026;
			
			public const int SYS_LitDeleteSomething = 2131624027;
			
			public const int SYS_LitDocumentsFileNotFound = 2131624028;
			
			public const int SYS_LitDownloadFromOneDrive = 2131624029;
			
			public const int SYS_LitErrorHandlerMsgBoxTitle = 2131624030;
			
			public const int SYS_LitExecute = 2131624031;
			
			public const int SYS_LitExportInProgress = 2131624032;
			
			public const int SYS_LitInfo = 2131624033;
			
			public const int SYS_LitListAll = 2131624034;
			
			public const int SYS_LitNoEntries = 2131624035;
			
			public const int SYS_LitNoMatchingEntryFound = 2131624036;
			
			public const int SYS_LitOptions = 2131624037;
			
			public const int SYS_LitPdfFiles = 2131624038;
			
			public const int SYS_LitPrivacyPolicy = 2131624039;
			
			public const int SYS_LitRenameSomething = 2131624040;
			
			public const int SYS_LitSearchFile = 2131624041;
			
			public const int SYS_LitSelectFile = 2131624042;
			
			public const int SYS_LitSettings = 2131624043;
			
			public const int SYS_LitSortAsc = 2131624044;
			
			public const int SYS_LitSortDesc = 2131624045;
			
			public const int SYS_LitTrialVersion = 2131624046;
			
			public const int SYS_LitUpdateSomething = 2131624047;
			
			public const int SYS_LitVersion = 2131624048;
			
			public const int SYS_mfiCancel_Text = 2131624136;
			
			public const int SYS_mfiMoveToHere_Text = 2131624137;
			
			public const int SYS_MsgAskForDeleteSomething = 2131624049;
			
			public const int SYS_MsgAskForDeleteSomething_Command1 = 2131624050;
			
			public const int SYS_MsgAskForDeleteSomething_Command2 = 2131624051;
			
			public const int SYS_MsgAskForFileAction = 2131624052;
			
			public const int SYS_MsgAskForFileAction_Command1 = 2131624053;
			
			public const int SYS_MsgAskForFileAction_Command2 = 2131624054;
			
			public const int SYS_MsgAskForFileAction_Command3 = 2131624055;
			
			public const int SYS_MsgAskForFileAction_Title = 2131624056;
			
			public const int SYS_MsgAskForSave = 2131624057;
			
			public const int SYS_MsgAskForSave_Command1 = 2131624058;
			
			public const int SYS_MsgAskForSave_Command2 = 2131624059;
			
			public const int SYS_MsgAskForSave_Command3 = 2131624060;
			
			public const int SYS_MsgErrorBackUp = 2131624061;
			
			public const int SYS_MsgErrorBackUpRestore = 2131624062;
			
			public const int SYS_MsgErrorCreateCsv = 2131624063;
			
			public const int SYS_MsgErrorCreateFile = 2131624064;
			
			public const int SYS_MsgErrorCreatePdf = 2131624065;
			
			public const int SYS_MsgErrorFileLoad = 2131624066;
			
			public const int SYS_MsgErrorFileNotFound = 2131624067;
			
			public const int SYS_MsgErrorFileNotFound_Title = 2131624068;
			
			public const int SYS_MsgErrorLogin = 2131624069;
			
			public const int SYS_MsgErrorNoValidBackup = 2131624070;
			
			public const int SYS_MsgErrorNoValidBackup_Title = 2131624071;
			
			public const int SYS_MsgErrorSendMail = 2131624072;
			
			public const int SYS_MsgInfoBackUp = 2131624073;
			
			public const int SYS_MsgInfoBackUp_Title = 2131624074;
			
			public const int SYS_MsgInfoBackupRestored = 2131624075;
			
			public const int SYS_MsgInfoCsvCreated = 2131624076;
			
			public const int SYS_MsgInfoDatabaseCleaned = 2131624077;
			
			public const int SYS_MsgInfoFileCreated = 2131624078;
			
			public const int SYS_MsgInfoPdfCreated = 2131624079;
			
			public const int SYS_MsgWarningInvalidDate = 2131624080;
			
			public const int SYS_MsgWarningInvalidNumber = 2131624081;
			
			public const int SYS_MsgWarningInvalidNumberRange = 2131624082;
			
			public const int SYS_pivotItemInfo_Header = 2131624138;
			
			public const int SYS_pivotItemOptions_Header = 2131624139;
			
			public const int SYS__AppBackupFolder = 2131624083;
			
			public const int SYS__AppTitle_Text = 2131624084;
			
			public const int SYS__LitAppDescriptionExtended = 2131624085;
			
			public const int SYS__PackageDescription = 2131624086;
			
			public const int SYS__PackageDisplayName = 2131624087;
			
			public const int MsgAskForDeleteMeterGroup_Title = 2131624325;
			public const int MsgAskForDeleteMeterReading_Title = 2131624326;
			public const int MsgAskForDeleteMeterVersion_Title = 2131624327;
			public const int MsgAskForImportReadings_Title = 2131624328;
			public const int MsgWarningMissingName = 2131624329;
			public const int SYS_cmdAppReview_Text = 2131624330;
			public const int SYS_lblNoPwd_Text = 2131624331;
			public const int SYS_lblPwd_Text = 2131624332;
			public const int SYS_lblPwdNew_Text = 2131624333;
			public const int SYS_lblPwdRepeat_Text = 2131624334;
			public const int SYS_MsgAskForDeleteSomething_Title = 2131624335;
			public const int SYS_MsgAskForSave_Title = 2131624336;
			public const int SYS_MsgErrorPasswordRepetitionMismatch = 2131624337;
			public const int SYS_MsgErrorWrongPassword = 2131624338;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
