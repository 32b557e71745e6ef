' Stand-in for Microsoft.Office.Interop.Excel: the Excel enumerations the project names, with the
' values Excel's object model documents for them (the code compares and casts them as numbers).
Namespace Microsoft.Office.Interop.Excel

    Public Enum Constants
        xlColorIndexAutomatic = -4105
    End Enum

    Public Enum XlApplicationInternational
        xlDecimalSeparator = 3
        xlListSeparator = 5
    End Enum

    Public Enum XlAutoFillType
        xlFillDefault = 0
    End Enum

    ''' <summary>
    ''' Excel also has xlAxisCrossesCustom (-4114), which is missing here. Reading Crosses from an
    ''' axis that crosses at a set value gives -4114, and that number has no name in this enum.
    ''' </summary>
    Public Enum XlAxisCrosses
        xlAxisCrossesAutomatic = -4105
        xlAxisCrossesMaximum = 2
        xlAxisCrossesMinimum = 4
    End Enum

    Public Enum XlAxisGroup
        xlPrimary = 1
        xlSecondary = 2
    End Enum

    Public Enum XlAxisType
        xlCategory = 1
        xlValue = 2
    End Enum

    Public Enum XlBordersIndex
        xlEdgeLeft = 7
        xlEdgeTop = 8
        xlEdgeBottom = 9
        xlEdgeRight = 10
        xlInsideVertical = 11
        xlInsideHorizontal = 12
    End Enum

    Public Enum XlCalculation
        xlCalculationAutomatic = -4105
        xlCalculationManual = -4135
        xlCalculationSemiautomatic = 2
    End Enum

    Public Enum XlCalculationState
        xlDone = 0
        xlCalculating = 1
        xlPending = 2
    End Enum

    Public Enum XlChartType
        xlXYScatter = -4169
        xlRadar = -4151
        xlDoughnut = -4120
        xl3DPie = -4102
        xl3DLine = -4101
        xl3DColumn = -4100
        xl3DArea = -4098
        xlArea = 1
        xlLine = 4
        xlPie = 5
        xlBubble = 15
        xlColumnClustered = 51
        xlColumnStacked = 52
        xlColumnStacked100 = 53
        xl3DColumnClustered = 54
        xl3DColumnStacked = 55
        xl3DColumnStacked100 = 56
        xlBarClustered = 57
        xlBarStacked = 58
        xlBarStacked100 = 59
        xl3DBarClustered = 60
        xl3DBarStacked = 61
        xl3DBarStacked100 = 62
        xlLineStacked = 63
        xlLineStacked100 = 64
        xlLineMarkers = 65
        xlLineMarkersStacked = 66
        xlLineMarkersStacked100 = 67
        xlPieExploded = 69
        xlXYScatterSmooth = 72
        xlXYScatterSmoothNoMarkers = 73
        xlXYScatterLines = 74
        xlXYScatterLinesNoMarkers = 75
        xlAreaStacked = 76
        xlAreaStacked100 = 77
        xlDoughnutExploded = 80
        xlRadarMarkers = 81
        xlRadarFilled = 82
        xlStockHLC = 88
        xlStockOHLC = 89
        xlStockVHLC = 90
        xlStockVOHLC = 91
    End Enum

    Public Enum XlColorIndex
        xlColorIndexAutomatic = -4105
        xlColorIndexNone = -4142
    End Enum

    Public Enum XlCopyPictureFormat
        xlBitmap = 2
        xlPicture = -4147
    End Enum

    Public Enum XlDeleteShiftDirection
        xlShiftToLeft = -4159
        xlShiftUp = -4162
    End Enum

    Public Enum XlDVAlertStyle
        xlValidAlertStop = 1
    End Enum

    Public Enum XlDVType
        xlValidateWholeNumber = 1
        xlValidateDecimal = 2
        xlValidateList = 3
        xlValidateCustom = 7
    End Enum

    Public Enum XlFormatConditionOperator
        xlBetween = 1
        xlNotBetween = 2
        xlEqual = 3
        xlNotEqual = 4
        xlGreater = 5
        xlLess = 6
        xlGreaterEqual = 7
        xlLessEqual = 8
    End Enum

    Public Enum XlFormatConditionType
        xlCellValue = 1
        xlExpression = 2
        xlDataBar = 4
        xlIconSet = 6
    End Enum

    Public Enum XlHAlign
        xlHAlignGeneral = 1
        xlHAlignFill = 5
        xlHAlignCenterAcrossSelection = 7
        xlHAlignCenter = -4108
        xlHAlignDistributed = -4117
        xlHAlignJustify = -4130
        xlHAlignLeft = -4131
        xlHAlignRight = -4152
    End Enum

    Public Enum XlInsertShiftDirection
        xlShiftDown = -4121
        xlShiftToRight = -4161
    End Enum

    Public Enum XlLegendPosition
        xlLegendPositionCorner = 2
        xlLegendPositionBottom = -4107
        xlLegendPositionLeft = -4131
        xlLegendPositionRight = -4152
        xlLegendPositionTop = -4160
    End Enum

    Public Enum XlListObjectSourceType
        xlSrcRange = 1
    End Enum

    Public Enum XlMarkerStyle
        xlMarkerStyleSquare = 1
        xlMarkerStyleDiamond = 2
        xlMarkerStyleTriangle = 3
        xlMarkerStyleStar = 5
        xlMarkerStyleCircle = 8
        xlMarkerStylePlus = 9
        xlMarkerStyleDash = -4115
        xlMarkerStyleDot = -4118
        xlMarkerStyleNone = -4142
        xlMarkerStyleX = -4168
    End Enum

    Public Enum XlPageOrientation
        xlPortrait = 1
        xlLandscape = 2
    End Enum

    Public Enum XlPictureAppearance
        xlScreen = 1
    End Enum

    Public Enum XlReferenceStyle
        xlA1 = 1
        xlR1C1 = -4150
    End Enum

    Public Enum XlRowCol
        xlRows = 1
        xlColumns = 2
    End Enum

    Public Enum XlScaleType
        xlScaleLinear = -4132
        xlScaleLogarithmic = -4133
    End Enum

    ''' <summary>
    ''' Excel also has xlSheetVeryHidden (2), which is missing here. A very hidden sheet reports 2,
    ''' and that value casts to no named member of this enum.
    ''' </summary>
    Public Enum XlSheetVisibility
        xlSheetHidden = 0
        xlSheetVisible = -1
    End Enum

    Public Enum XlTickLabelPosition
        xlTickLabelPositionNextToAxis = 4
        xlTickLabelPositionHigh = -4127
        xlTickLabelPositionLow = -4134
        xlTickLabelPositionNone = -4142
    End Enum

    Public Enum XlUnderlineStyle
        xlUnderlineStyleSingle = 2
        xlUnderlineStyleSingleAccounting = 4
        xlUnderlineStyleDoubleAccounting = 5
        xlUnderlineStyleDouble = -4119
        xlUnderlineStyleNone = -4142
    End Enum

    Public Enum XlVAlign
        xlVAlignBottom = -4107
        xlVAlignCenter = -4108
        xlVAlignDistributed = -4117
        xlVAlignJustify = -4130
        xlVAlignTop = -4160
    End Enum

    Public Enum XlYesNoGuess
        xlGuess = 0
        xlYes = 1
        xlNo = 2
    End Enum

End Namespace
