/*
 * Static helpers that query installed products through MsiImports and parse the text of installer
 * UI messages. The product lookups turn native return codes into lists or Try-pattern results. The
 * parsers apply three precompiled case-insensitive regexes to the "1: x 2: y 3: z" field layout,
 * then check that each message subtype has the fields it needs. The icon and button mappers mask
 * the UI flags before switching on them.
 */
using Xceed.Installer.Common.Properties;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Xceed.Installer.Common
{
   internal static class MsiHelper
   {
      /// <summary>
      /// Referring to the constants declared below is valid, because constants are fixed at compile
      /// time.
      /// </summary>
      private static readonly Regex ActionStartMessageRegex =
         new Regex( ActionStartMessageExpression, RegexOptions.Compiled | RegexOptions.IgnoreCase );

      private static readonly Regex CommonDataMessageRegex =
         new Regex( CommonDataMessageExpression, RegexOptions.Compiled | RegexOptions.IgnoreCase );

      private static readonly Regex ProgressMessageRegex =
         new Regex( ProgressMessageExpression, RegexOptions.Compiled | RegexOptions.IgnoreCase );

      #region Constants

      /// <summary>
      /// The greedy ".*\.\s" runs up to the last period followed by whitespace, and Data takes the
      /// rest. Example: "Action: InstallFiles. Copying new files" yields "Copying new files".
      /// </summary>
      private const string ActionStartMessageExpression = @".*\.\s(?<Data>.*)?";
      /// <summary>
      /// Field 1 is a single digit. Field 2 is greedy up to a whitespace before the optional "3: "
      /// label, and Field 3 takes the remainder. Example: "1: 2 2: 1 " gives Field1 "2 " and Field2
      /// "1 ".
      /// </summary>
      private const string CommonDataMessageExpression = @"(?:1:\s)(?<Field1>\d\s)(?:2:\s)(?<Field2>.*\s)(?:3:\s)?(?<Field3>.*)?";
      /// <summary>
      /// Example: "1: 0 2: 1000 3: 0 4: 1" gives Field1 "0 ", Field2 "1000 ", Field3 "0 " and
      /// Field4 "1". Only Field 2 may hold more than one digit.
      /// </summary>
      private const string ProgressMessageExpression = @"(?:1:\s)(?<Field1>\d\s)(?:2:\s)(?<Field2>\d+\s)(?:3:\s)?(?<Field3>\d\s)?(?:4:\s)?(?<Field4>\d)?";

      #endregion

      #region Public methods

      /// <summary>
      /// Asks for related products at index 0, 1, 2 and so on until the call returns anything other
      /// than Success. The 39-character buffer fits a 38-character braced product code plus its
      /// terminator.
      /// </summary>
      public static List<string> FindRelatedProducts( string upgradeCode )
      {
         List<string> relatedProducts = new List<string>();

         StringBuilder productCodeBuffer = new StringBuilder( 39 );
         bool isEnumerationFinished = false;
         uint index = 0;

         do
         {
            MsiEnumRelatedProductsReturnValues enumReturn =
               MsiImports.MsiEnumRelatedProducts( upgradeCode, 0, index, productCodeBuffer );

            if( enumReturn != MsiEnumRelatedProductsReturnValues.Success )
            {
               isEnumerationFinished = true;
               break;
            }

            string productCode = productCodeBuffer.ToString();
            // Empty codes are skipped, so the list holds only non-empty product codes.
            if( productCode.Length > 0 )
               relatedProducts.Add( productCode );

            ++index;
         }
         while( !isEnumerationFinished );

         return relatedProducts;
      }

      public static bool TryGetPackageCode( string productCode, out string packageCode )
      {
         return TryGetPropertyValue( productCode, "PackageCode", out packageCode );
      }

      public static bool TryGetVersion( string productCode, out Version version )
      {
         string versionString;

         // A value that Version cannot parse gives false and a null version rather than an
         // exception.
         if( TryGetPropertyValue( productCode, "VersionString", out versionString ) == true )
         {
            try
            {
               version = new Version( versionString );

               return true;
            }
            catch
            {
               version = null;

               return false;
            }
         }
         else
         {
            version = null;

            return false;
         }
      }

      /// <summary>
      /// On failure the value is an empty string, not null, and every exception is caught. MoreData
      /// means the buffer was too small, and the cut-off text is still returned as success.
      /// </summary>
      public static bool TryGetPropertyValue( string productCode, string propertyName, out string propertyValue )
      {
         try
         {
            int bufferSize = MsiImports.PropertyMaxLength;
            StringBuilder propertyData = new StringBuilder( bufferSize );
            MsiGetProductInfoReturnValues returnCode =
               MsiImports.MsiGetProductInfo( productCode, propertyName, propertyData, ref bufferSize );

            if( ( returnCode == MsiGetProductInfoReturnValues.Success ) ||
                ( returnCode == MsiGetProductInfoReturnValues.MoreData ) )
            {
               // If MoreData is returned, 
               // the property data was truncated. We'll use it anyway.
               propertyValue = propertyData.ToString();

               return true;
            }
            else
            {
               propertyValue = string.Empty;

               return false;
            }
         }
         catch
         {
            propertyValue = string.Empty;

            return false;
         }
      }

      #region MessageBox helpers

      /// <summary>
      /// Masking with 0xF0 keeps only the icon bits. Any other value maps to None.
      /// </summary>
      public static MessageBoxIcon GetMessageBoxIconFromUIFlags( MsiUIFlags uiFlags )
      {
         // Only the icon bits are relevant here.
         switch( ( MsiUIFlags )( ( int )uiFlags & 0xF0 ) )
         {
            case MsiUIFlags.IconHand:
               return MessageBoxIcon.Error;

            case MsiUIFlags.IconQuestion:
               return MessageBoxIcon.Question;

            case MsiUIFlags.IconExclamation:
               return MessageBoxIcon.Warning;

            case MsiUIFlags.IconAsterisk:
               return MessageBoxIcon.Information;
         }

         return MessageBoxIcon.None;
      }

      /// <summary>
      /// Masking with 0x0F keeps only the button bits. Any value without a case maps to OK.
      /// </summary>
      public static MessageBoxButtons GetMessageBoxButtonsFromUIFlags( MsiUIFlags uiFlags )
      {
         // Only the button bits are relevant here.
         switch( ( MsiUIFlags )( ( int )uiFlags & 0x0F ) )
         {
            case MsiUIFlags.ButtonsAbortRetryIgnore:
               return MessageBoxButtons.AbortRetryIgnore;

            case MsiUIFlags.ButtonsOkCancel:
               return MessageBoxButtons.OKCancel;

            case MsiUIFlags.ButtonsRetryCancel:
               return MessageBoxButtons.RetryCancel;

            case MsiUIFlags.ButtonsYesNo:
               return MessageBoxButtons.YesNo;

            case MsiUIFlags.ButtonsYesNoCancel:
               return MessageBoxButtons.YesNoCancel;
         }

         return MessageBoxButtons.OK;
      }

      #endregion

      #region Message parsing helpers

      /// <summary>
      /// A null message makes Match throw ArgumentNullException, which is caught, so the method
      /// returns false.
      /// </summary>
      public static bool TryParseActionStartMessage( string actionStartMessage, out string value )
      {
         value = null;

         try
         {
            Match match = ActionStartMessageRegex.Match( actionStartMessage );

            if( !match.Success )
               return false;

            value = match.Groups[ "Data" ].Value;

            return true;
         }
         catch
         {
            return false;
         }
      }

      public static bool TryParseCommonDataMessage( string commonDataMessage,
        out CommonDataMessageType messageType,
        out string field2, out string field3 )
      {
         messageType = CommonDataMessageType.None;
         field2 = null;
         field3 = null;

         if( string.IsNullOrEmpty( commonDataMessage ) )
            return false;

         try
         {
            Match commonDataMatch = CommonDataMessageRegex.Match( commonDataMessage );
            if( commonDataMatch.Success )
            {
               Group field1 = commonDataMatch.Groups[ "Field1" ];
               Group field2Group = commonDataMatch.Groups[ "Field2" ];
               Group field3Group = commonDataMatch.Groups[ "Field3" ];

               if( field1.Success == false )
                  return false;
               else
               {
                  // Field 1 chooses the subtype. 0 is Language and needs fields 2 and 3, 1 is
                  // Caption and 2 is CancelShow, both needing field 2. Any other digit returns
                  // false.
                  switch( field1.Value.Trim() )
                  {
                     case "0":
                        if( ( field2Group.Success == false ) || ( field3Group.Success == false ) )
                           return false;

                        messageType = CommonDataMessageType.Language;
                        field2 = field2Group.Value.Trim();
                        field3 = field3Group.Value.Trim();

                        return true;

                     case "1":
                        if( field2Group.Success == false )
                           return false;

                        messageType = CommonDataMessageType.Caption;
                        field2 = field2Group.Value.Trim();

                        return true;

                     case "2":
                        if( field2Group.Success == false )
                           return false;

                        messageType = CommonDataMessageType.CancelShow;
                        field2 = field2Group.Value.Trim();

                        return true;
                  }
               }
            }
         }
         catch
         {
         }

         return false;
      }

      public static bool TryParseProgressMessage( string progressMessage, out ProgressMessageType messageType,
         out long? field2, out long? field3, out long? field4 )
      {
         messageType = ProgressMessageType.None;
         field2 = null;
         field3 = null;
         field4 = null;

         if( string.IsNullOrEmpty( progressMessage ) )
            return false;

         try
         {
            Match progressMatch = ProgressMessageRegex.Match( progressMessage );
            if( progressMatch.Success )
            {
               Group field1 = progressMatch.Groups[ "Field1" ];
               Group field2Group = progressMatch.Groups[ "Field2" ];
               Group field3Group = progressMatch.Groups[ "Field3" ];
               Group field4Group = progressMatch.Groups[ "Field4" ];

               if( field1.Success == false )
                  return false;
               else
               {
                  // Field 1 chooses the subtype. 0 is Reset, 1 is ActionInfo, 2 is ProgressReport
                  // and 3 is ProgressAddition; any other digit returns false.
                  switch( field1.Value.Trim() )
                  {
                     case "0":
                        if( ( field2Group.Success == false ) ||
                            ( field3Group.Success == false ) ||
                            ( field4Group.Success == false ) )
                           return false;

                        messageType = ProgressMessageType.Reset;
                        // A value too large for long makes long.Parse throw, which is caught, so
                        // the method returns false.
                        field2 = long.Parse( field2Group.Value.Trim() );
                        field3 = long.Parse( field3Group.Value.Trim() );
                        field4 = long.Parse( field4Group.Value.Trim() );

                        return true;

                     case "1":
                        if( field3Group.Success == false )
                           return false;

                        // For ActionInfo, field 2, the step, is required and parsed only when
                        // field 3 is 1. Otherwise field 2 stays null.
                        long field3Value = long.Parse( field3Group.Value.Trim() );
                        if( ( field3Value == 1 ) && ( field2Group.Success == false ) )
                           return false;

                        messageType = ProgressMessageType.ActionInfo;
                        field3 = field3Value;
                        if( field3.Value == 1 )
                           field2 = long.Parse( field2Group.Value.Trim() );

                        return true;

                     case "2":
                        if( field2Group.Success == false )
                           return false;

                        messageType = ProgressMessageType.ProgressReport;
                        field2 = long.Parse( field2Group.Value.Trim() );

                        return true;

                     case "3":
                        if( field2Group.Success == false )
                           return false;

                        messageType = ProgressMessageType.ProgressAddition;
                        field2 = long.Parse( field2Group.Value.Trim() );

                        return true;
                  }
               }
            }
         }
         catch
         {
         }

         return false;
      }
      #endregion

      #endregion
   }
}
