namespace DraneTia.Xbrl.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DraneTia.Xbrl.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string CalculationCreditCreditNegWeightError {
            get {
                return ResourceManager.GetString("CalculationCreditCreditNegWeightError", resourceCulture);
            }
        }

        internal static string CalculationCreditDebitPosWeightError {
            get {
                return ResourceManager.GetString("CalculationCreditDebitPosWeightError", resourceCulture);
            }
        }
        
        internal static string CalculationDebitCreditPosWeightError {
            get {
                return ResourceManager.GetString("CalculationDebitCreditPosWeightError", resourceCulture);
            }
        }
        
        internal static string CalculationDebitDebitPosWeight {
            get {
                return ResourceManager.GetString("CalculationDebitDebitPosWeight", resourceCulture);
            }
        }
        
        internal static string CalculationInvalidDataTypeError {
            get {
                return ResourceManager.GetString("CalculationInvalidDataTypeError", resourceCulture);
            }
        }
        
        internal static string CalculationRecursionError {
            get {
                return ResourceManager.GetString("CalculationRecursionError", resourceCulture);
            }
        }
        
        internal static string CalculationWeightMustNotBeZero {
            get {
                return ResourceManager.GetString("CalculationWeightMustNotBeZero", resourceCulture);
            }
        }
        
        internal static string DoubleGroupContextError {
            get {
                return ResourceManager.GetString("DoubleGroupContextError", resourceCulture);
            }
        }
        
        internal static string ElementMustBeSimpleLinkError {
            get {
                return ResourceManager.GetString("ElementMustBeSimpleLinkError", resourceCulture);
            }
        }
        
        internal static string FrisCBSValidateContextCountError {
            get {
                return ResourceManager.GetString("FrisCBSValidateContextCountError", resourceCulture);
            }
        }
        
        internal static string FrisCBSValidateIdentifierError {
            get {
                return ResourceManager.GetString("FrisCBSValidateIdentifierError", resourceCulture);
            }
        }
        
        internal static string FrisCBSValidateIdentifierSchemeError {
            get {
                return ResourceManager.GetString("FrisCBSValidateIdentifierSchemeError", resourceCulture);
            }
        }
        
        internal static string FrisCBSValidateIdentifierValueError {
            get {
                return ResourceManager.GetString("FrisCBSValidateIdentifierValueError", resourceCulture);
            }
        }
        
        internal static string FrisCBSValidateUnitsError {
            get {
                return ResourceManager.GetString("FrisCBSValidateUnitsError", resourceCulture);
            }
        }
        
        internal static string FrisCBSValidateUnitsMeasureError {
            get {
                return ResourceManager.GetString("FrisCBSValidateUnitsMeasureError", resourceCulture);
            }
        }
        
        internal static string FrisICLValidateContextsError {
            get {
                return ResourceManager.GetString("FrisICLValidateContextsError", resourceCulture);
            }
        }
        
        internal static string FrisKvContextEqualEndDateError {
            get {
                return ResourceManager.GetString("FrisKvContextEqualEndDateError", resourceCulture);
            }
        }
        
        internal static string FrisKvContextRequiresScenarioError {
            get {
                return ResourceManager.GetString("FrisKvContextRequiresScenarioError", resourceCulture);
            }
        }
        
        internal static string FrisKvEqualIdentifiersError {
            get {
                return ResourceManager.GetString("FrisKvEqualIdentifiersError", resourceCulture);
            }
        }
        
        internal static string FrisKvkDateOfAdoptionForIssueOfFinancialStatementsAfterEndDataFinancial {
            get {
                return ResourceManager.GetString("FrisKvkDateOfAdoptionForIssueOfFinancialStatementsAfterEndDataFinancial", resourceCulture);
            }
        }
        
        internal static string FrisKvkDateOfAdoptionForIssueOfFinancialStatementsBeforeToday {
            get {
                return ResourceManager.GetString("FrisKvkDateOfAdoptionForIssueOfFinancialStatementsBeforeToday", resourceCulture);
            }
        }
        
        internal static string FrisKvkDateOfAdoptionForIssueOfFinancialStatementsMustBePresent {
            get {
                return ResourceManager.GetString("FrisKvkDateOfAdoptionForIssueOfFinancialStatementsMustBePresent", resourceCulture);
            }
        }
        
        internal static string FrisKvkEndAfterStartDatePeriodError {
            get {
                return ResourceManager.GetString("FrisKvkEndAfterStartDatePeriodError", resourceCulture);
            }
        }
        
        internal static string FrisKvkEndDateBeforeTodayPeriodError {
            get {
                return ResourceManager.GetString("FrisKvkEndDateBeforeTodayPeriodError", resourceCulture);
            }
        }
        
        internal static string FrisKvkEndDateMustMatchPeriodError {
            get {
                return ResourceManager.GetString("FrisKvkEndDateMustMatchPeriodError", resourceCulture);
            }
        }
        
        internal static string FrisKvkEndDatePeriodError {
            get {
                return ResourceManager.GetString("FrisKvkEndDatePeriodError", resourceCulture);
            }
        }
        
        internal static string FrisKvkStartDatePeriodError {
            get {
                return ResourceManager.GetString("FrisKvkStartDatePeriodError", resourceCulture);
            }
        }
        
        internal static string FrisKvkStartEndDatePeriodError {
            get {
                return ResourceManager.GetString("FrisKvkStartEndDatePeriodError", resourceCulture);
            }
        }
        
        internal static string FrisKvkUnitMeasurePrefixError {
            get {
                return ResourceManager.GetString("FrisKvkUnitMeasurePrefixError", resourceCulture);
            }
        }
        
        internal static string FrisKvMustHaveContextWithInstantError {
            get {
                return ResourceManager.GetString("FrisKvMustHaveContextWithInstantError", resourceCulture);
            }
        }
        
        internal static string FrisKvMustHaveContextWithPeriodError {
            get {
                return ResourceManager.GetString("FrisKvMustHaveContextWithPeriodError", resourceCulture);
            }
        }
        
        internal static string FrisKvValidIdentifierError {
            get {
                return ResourceManager.GetString("FrisKvValidIdentifierError", resourceCulture);
            }
        }
        
        internal static string FrisKvValidSchemeError {
            get {
                return ResourceManager.GetString("FrisKvValidSchemeError", resourceCulture);
            }
        }
        
        internal static string FrisOBValidateContextsEndDateError {
            get {
                return ResourceManager.GetString("FrisOBValidateContextsEndDateError", resourceCulture);
            }
        }
        
        internal static string FrisOBValidateContextsError {
            get {
                return ResourceManager.GetString("FrisOBValidateContextsError", resourceCulture);
            }
        }
        
        internal static string FrisOBValidateContextsIdentifierSchemeError {
            get {
                return ResourceManager.GetString("FrisOBValidateContextsIdentifierSchemeError", resourceCulture);
            }
        }
        
        internal static string FrisOBValidateContextsScenariosError {
            get {
                return ResourceManager.GetString("FrisOBValidateContextsScenariosError", resourceCulture);
            }
        }
        
        internal static string FrisOBValidateContextsStartDateError {
            get {
                return ResourceManager.GetString("FrisOBValidateContextsStartDateError", resourceCulture);
            }
        }
        
        internal static string FrisValidateContextIdentifiersError {
            get {
                return ResourceManager.GetString("FrisValidateContextIdentifiersError", resourceCulture);
            }
        }
        
        internal static string FrisValidateDecimalsAreInfiniteError {
            get {
                return ResourceManager.GetString("FrisValidateDecimalsAreInfiniteError", resourceCulture);
            }
        }
        
        internal static string FrisValidateUnitsAreInEurosError {
            get {
                return ResourceManager.GetString("FrisValidateUnitsAreInEurosError", resourceCulture);
            }
        }
        
        internal static string FrisWpdDuplicateTuplesError {
            get {
                return ResourceManager.GetString("FrisWpdDuplicateTuplesError", resourceCulture);
            }
        }
        
        internal static string FrisWpdInstanceMustNotContainDuplicatesError {
            get {
                return ResourceManager.GetString("FrisWpdInstanceMustNotContainDuplicatesError", resourceCulture);
            }
        }
        
        internal static string FrisWpdTupleMustContainItemError {
            get {
                return ResourceManager.GetString("FrisWpdTupleMustContainItemError", resourceCulture);
            }
        }
        
        internal static string FrisWpdTupleMustNotBeNilError {
            get {
                return ResourceManager.GetString("FrisWpdTupleMustNotBeNilError", resourceCulture);
            }
        }
        
        internal static string InvalidBalanceTypeError {
            get {
                return ResourceManager.GetString("InvalidBalanceTypeError", resourceCulture);
            }
        }
        
        internal static string InvalidCalculation {
            get {
                return ResourceManager.GetString("InvalidCalculation", resourceCulture);
            }
        }
        
        internal static string InvalidEssenceAliasError {
            get {
                return ResourceManager.GetString("InvalidEssenceAliasError", resourceCulture);
            }
        }
        
        internal static string InvalidPeriodTypeError {
            get {
                return ResourceManager.GetString("InvalidPeriodTypeError", resourceCulture);
            }
        }
        
        internal static string PdfDoubleEntry {
            get {
                return ResourceManager.GetString("PdfDoubleEntry", resourceCulture);
            }
        }
        
        internal static string PeriodNotAllowedTypeError {
            get {
                return ResourceManager.GetString("PeriodNotAllowedTypeError", resourceCulture);
            }
        }
        
        internal static string UnableToFindElementError {
            get {
                return ResourceManager.GetString("UnableToFindElementError", resourceCulture);
            }
        }
        
        internal static string UnableToFindRequiredElementError {
            get {
                return ResourceManager.GetString("UnableToFindRequiredElementError", resourceCulture);
            }
        }
        
        internal static string XbrlEitherPrecisionOrDecimalsError {
            get {
                return ResourceManager.GetString("XbrlEitherPrecisionOrDecimalsError", resourceCulture);
            }
        }
        
        internal static string XbrlFootnoteArcNotFoundError {
            get {
                return ResourceManager.GetString("XbrlFootnoteArcNotFoundError", resourceCulture);
            }
        }
        
        internal static string XbrlFootnoteLabelNotFoundError {
            get {
                return ResourceManager.GetString("XbrlFootnoteLabelNotFoundError", resourceCulture);
            }
        }
        
        internal static string XbrlFootnoteNoLanguageFoundError {
            get {
                return ResourceManager.GetString("XbrlFootnoteNoLanguageFoundError", resourceCulture);
            }
        }
        
        internal static string XbrlFootnotePointsToContextError {
            get {
                return ResourceManager.GetString("XbrlFootnotePointsToContextError", resourceCulture);
            }
        }
        
        internal static string XbrlFootnotePointsToDocumentError {
            get {
                return ResourceManager.GetString("XbrlFootnotePointsToDocumentError", resourceCulture);
            }
        }
        
        internal static string XbrlFootnotePointsToUnitError {
            get {
                return ResourceManager.GetString("XbrlFootnotePointsToUnitError", resourceCulture);
            }
        }
        
        internal static string XbrlInvalidUnitRefError {
            get {
                return ResourceManager.GetString("XbrlInvalidUnitRefError", resourceCulture);
            }
        }
        
        internal static string XbrlItemRequiresInstantError {
            get {
                return ResourceManager.GetString("XbrlItemRequiresInstantError", resourceCulture);
            }
        }
        
        internal static string XbrlItemRequiresPeriodOrForeverError {
            get {
                return ResourceManager.GetString("XbrlItemRequiresPeriodOrForeverError", resourceCulture);
            }
        }
        
        internal static string XbrlMeasureCurrencyInvalidError {
            get {
                return ResourceManager.GetString("XbrlMeasureCurrencyInvalidError", resourceCulture);
            }
        }
        
        internal static string XbrlMeasurePureShareError {
            get {
                return ResourceManager.GetString("XbrlMeasurePureShareError", resourceCulture);
            }
        }
        
        internal static string XbrlMonetaryInvalidUnitError {
            get {
                return ResourceManager.GetString("XbrlMonetaryInvalidUnitError", resourceCulture);
            }
        }
        
        internal static string XbrlMonetaryNoUnitError {
            get {
                return ResourceManager.GetString("XbrlMonetaryNoUnitError", resourceCulture);
            }
        }
        
        internal static string XbrlNoPrecisionWithNilItemError {
            get {
                return ResourceManager.GetString("XbrlNoPrecisionWithNilItemError", resourceCulture);
            }
        }
        
        internal static string XbrlPrecisionRequiredError {
            get {
                return ResourceManager.GetString("XbrlPrecisionRequiredError", resourceCulture);
            }
        }
        
        internal static string XbrlScenarioContainsXbrlElementsError {
            get {
                return ResourceManager.GetString("XbrlScenarioContainsXbrlElementsError", resourceCulture);
            }
        }
        
        internal static string XbrlScenarioContainsXbrlItemsError {
            get {
                return ResourceManager.GetString("XbrlScenarioContainsXbrlItemsError", resourceCulture);
            }
        }
        
        internal static string XbrlSegmentContainsXbrlElementsError {
            get {
                return ResourceManager.GetString("XbrlSegmentContainsXbrlElementsError", resourceCulture);
            }
        }
        
        internal static string XbrlSegmentContainsXbrlItemsError {
            get {
                return ResourceManager.GetString("XbrlSegmentContainsXbrlItemsError", resourceCulture);
            }
        }
        
        internal static string XbrlSharesInvalidUnitError {
            get {
                return ResourceManager.GetString("XbrlSharesInvalidUnitError", resourceCulture);
            }
        }
        
        internal static string XbrlSharesNoUnitError {
            get {
                return ResourceManager.GetString("XbrlSharesNoUnitError", resourceCulture);
            }
        }
        
        internal static string XbrlStartDateAfterEndDateError {
            get {
                return ResourceManager.GetString("XbrlStartDateAfterEndDateError", resourceCulture);
            }
        }
        
        internal static string XbrlUnitEssenceAliasError {
            get {
                return ResourceManager.GetString("XbrlUnitEssenceAliasError", resourceCulture);
            }
        }
        
        internal static string XbrlUnitMeasureCancelsError {
            get {
                return ResourceManager.GetString("XbrlUnitMeasureCancelsError", resourceCulture);
            }
        }
    }
}
