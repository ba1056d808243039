/* Stand-in for Windows Installer's msi.dll: the seven functions that MsiImports declares,
 * built as libmsi.so so that Mono finds it for "msi.dll" beside Xceed.Installer.Common.dll.
 *
 * Installed products are kept in the folder named by XCEED_MSI_STATE (read at every call;
 * without it, ~/.xceed-msi-stub): <ProductCode>.record, a file of Name=Value lines, and
 * <ProductCode>.msi, the cached copy of the package. A package, for this stand-in, is a text
 * file of Name=Value lines: ProductCode, UpgradeCode, PackageCode, ProductVersion, then
 * File=relative/path (copied into INSTALLDIR) and SampleFile=relative/path (copied into
 * SAMPLESINSTALLDIR), relative to the package's own folder. */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSTALL_USEREXIT 1602
#define ERROR_INSTALL_FAILURE 1603
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define ERROR_INSTALL_PACKAGE_INVALID 1620
#define ERROR_PRODUCT_VERSION 1638
#define ERROR_SUCCESS_REBOOT_REQUIRED 3010

#define INSTALLMESSAGE_ERROR 0x01000000u
#define INSTALLMESSAGE_FILESINUSE 0x05000000u
#define INSTALLMESSAGE_ACTIONSTART 0x08000000u
#define INSTALLMESSAGE_ACTIONDATA 0x09000000u
#define INSTALLMESSAGE_PROGRESS 0x0A000000u
#define INSTALLMESSAGE_COMMONDATA 0x0B000000u
#define MB_RETRYCANCEL 0x05u
#define MB_ICONERROR 0x10u

#define IDCANCEL 2
#define IDRETRY 4
#define IDIGNORE 5

typedef int ( *ui_handler )( void *context, unsigned int messageType, const char *message );

static unsigned int ui_level = 1; /* INSTALLUILEVEL_DEFAULT */
static ui_handler handler;
static unsigned int handler_filter;
static void *handler_context;
static unsigned int log_mode;
static char log_path[ PATH_MAX ];

/* Name=Value lines, in their order. */
typedef struct
{
  char **names;
  char **values;
  int count;
} props;

static void props_add( props *p, const char *name, const char *value )
{
  p->names = realloc( p->names, ( p->count + 1 ) * sizeof( char * ) );
  p->values = realloc( p->values, ( p->count + 1 ) * sizeof( char * ) );
  p->names[ p->count ] = strdup( name );
  p->values[ p->count++ ] = strdup( value );
}

static const char *props_get( const props *p, const char *name )
{
  for( int i = 0; i < p->count; i++ )
    if( strcmp( p->names[ i ], name ) == 0 )
      return p->values[ i ];
  return NULL;
}

static const char *props_text( const props *p, const char *name )
{
  const char *value = props_get( p, name );
  return value ? value : "";
}

static int props_has( const props *p, const char *name, const char *value )
{
  for( int i = 0; i < p->count; i++ )
    if( strcmp( p->names[ i ], name ) == 0 && strcmp( p->values[ i ], value ) == 0 )
      return 1;
  return 0;
}

static void props_set( props *p, const char *name, const char *value )
{
  for( int i = 0; i < p->count; i++ )
  {
    if( strcmp( p->names[ i ], name ) == 0 )
    {
      free( p->values[ i ] );
      p->values[ i ] = strdup( value );
      return;
    }
  }
  props_add( p, name, value );
}

static void props_free( props *p )
{
  for( int i = 0; i < p->count; i++ )
  {
    free( p->names[ i ] );
    free( p->values[ i ] );
  }
  free( p->names );
  free( p->values );
  memset( p, 0, sizeof( *p ) );
}

static int props_read( props *p, const char *path )
{
  FILE *file = fopen( path, "r" );
  char *line = NULL;
  size_t size = 0;

  if( file == NULL )
    return 0;

  while( getline( &line, &size, file ) >= 0 )
  {
    char *equal = strchr( line, '=' );
    line[ strcspn( line, "\r\n" ) ] = '\0';
    if( equal == NULL || equal == line )
      continue;
    *equal = '\0';
    props_add( p, line, equal + 1 );
  }

  free( line );
  fclose( file );
  return 1;
}

static int props_write( const props *p, const char *path )
{
  FILE *file = fopen( path, "w" );

  if( file == NULL )
    return 0;

  for( int i = 0; i < p->count; i++ )
    fprintf( file, "%s=%s\n", p->names[ i ], p->values[ i ] );

  return fclose( file ) == 0;
}

/* NAME=value and NAME="value", where "" inside the quotes is one ". */
static void parse_command_line( props *p, const char *commandLine )
{
  const char *c = commandLine ? commandLine : "";
  char *name = malloc( strlen( c ) + 1 ), *value = malloc( strlen( c ) + 1 );

  while( *c )
  {
    size_t n = 0, v = 0;

    while( isspace( ( unsigned char )*c ) )
      c++;
    while( *c && *c != '=' && !isspace( ( unsigned char )*c ) )
      name[ n++ ] = *c++;
    name[ n ] = '\0';
    if( *c != '=' )
      continue;
    c++;

    if( *c == '"' )
    {
      for( c++; *c; c++ )
      {
        if( *c == '"' && c[ 1 ] == '"' )
          value[ v++ ] = *c++;
        else if( *c == '"' )
        {
          c++;
          break;
        }
        else
          value[ v++ ] = *c;
      }
    }
    else
    {
      while( *c && !isspace( ( unsigned char )*c ) )
        value[ v++ ] = *c++;
    }
    value[ v ] = '\0';

    if( n > 0 )
      props_set( p, name, value );
  }

  free( name );
  free( value );
}

static void make_directories( const char *path )
{
  char buffer[ PATH_MAX ];

  snprintf( buffer, sizeof( buffer ), "%s", path );
  for( char *slash = strchr( buffer + 1, '/' ); slash != NULL; slash = strchr( slash + 1, '/' ) )
  {
    *slash = '\0';
    mkdir( buffer, 0755 );
    *slash = '/';
  }
  mkdir( buffer, 0755 );
}

static void state_directory( char *out, size_t size )
{
  const char *state = getenv( "XCEED_MSI_STATE" );

  if( state != NULL && *state )
    snprintf( out, size, "%s", state );
  else
    snprintf( out, size, "%s/.xceed-msi-stub", getenv( "HOME" ) ? getenv( "HOME" ) : "/tmp" );
}

/* The path of the product's record (extension ".record") or cached package (".msi"). */
static void product_path( char *out, size_t size, const char *productCode, const char *extension )
{
  char directory[ PATH_MAX ];
  size_t length;

  state_directory( directory, sizeof( directory ) );
  snprintf( out, size, "%s/%s", directory, productCode );
  length = strlen( directory ) + 1;
  for( char *c = out + length; *c; c++ )
    *c = toupper( ( unsigned char )*c );
  strncat( out, extension, size - strlen( out ) - 1 );
}

static int record_read( props *record, const char *productCode )
{
  char path[ PATH_MAX ];

  if( productCode == NULL || *productCode == '\0' )
    return 0;

  product_path( path, sizeof( path ), productCode, ".record" );
  return props_read( record, path );
}

static int compare_names( const void *a, const void *b )
{
  return strcmp( *( char *const * )a, *( char *const * )b );
}

/* The product codes of the installed products, in a stable order. */
static int installed_products( char ***codes )
{
  char directory[ PATH_MAX ];
  DIR *folder;
  struct dirent *entry;
  int count = 0;

  *codes = NULL;
  state_directory( directory, sizeof( directory ) );
  folder = opendir( directory );
  if( folder == NULL )
    return 0;

  while( ( entry = readdir( folder ) ) != NULL )
  {
    size_t length = strlen( entry->d_name );
    if( length > 7 && strcmp( entry->d_name + length - 7, ".record" ) == 0 )
    {
      *codes = realloc( *codes, ( count + 1 ) * sizeof( char * ) );
      ( *codes )[ count++ ] = strndup( entry->d_name, length - 7 );
    }
  }
  closedir( folder );

  qsort( *codes, count, sizeof( char * ), compare_names );
  return count;
}

static void free_products( char **codes, int count )
{
  for( int i = 0; i < count; i++ )
    free( codes[ i ] );
  free( codes );
}

static int compare_versions( const char *a, const char *b )
{
  int x[ 4 ] = { 0 }, y[ 4 ] = { 0 };

  sscanf( a ? a : "", "%d.%d.%d.%d", &x[ 0 ], &x[ 1 ], &x[ 2 ], &x[ 3 ] );
  sscanf( b ? b : "", "%d.%d.%d.%d", &y[ 0 ], &y[ 1 ], &y[ 2 ], &y[ 3 ] );
  for( int i = 0; i < 4; i++ )
    if( x[ i ] != y[ i ] )
      return x[ i ] < y[ i ] ? -1 : 1;
  return 0;
}

static int send_message( unsigned int messageType, const char *message )
{
  unsigned int bit = 1u << ( messageType >> 24 );

  if( log_path[ 0 ] && ( log_mode & bit ) )
  {
    FILE *log = fopen( log_path, "a" );
    if( log != NULL )
    {
      fprintf( log, "%s\n", message );
      fclose( log );
    }
  }

  if( handler != NULL && ( handler_filter & bit ) )
    return handler( handler_context, messageType, message );

  return 0;
}

static void send_start( const char *action, long long totalTicks )
{
  char text[ 256 ];
  time_t now = time( NULL );
  struct tm *local = localtime( &now );

  send_message( INSTALLMESSAGE_COMMONDATA, "1: 2 2: 1 " );
  /* A reset for the creation of the script (4: 1), then one for its execution (4: 0). */
  snprintf( text, sizeof( text ), "1: 0 2: %lld 3: 0 4: 1 ", totalTicks );
  send_message( INSTALLMESSAGE_PROGRESS, text );
  snprintf( text, sizeof( text ), "1: 0 2: %lld 3: 0 4: 0 ", totalTicks );
  send_message( INSTALLMESSAGE_PROGRESS, text );
  snprintf( text, sizeof( text ), "Action %02d:%02d:%02d: %s", local->tm_hour, local->tm_min, local->tm_sec, action );
  send_message( INSTALLMESSAGE_ACTIONSTART, text );
}

/* Lists, as " - name (id)" after the two characters \n, each process that holds the file open. */
static int processes_using( const char *path, char *list, size_t size )
{
  char real[ PATH_MAX ];
  DIR *processes;
  struct dirent *process;
  int count = 0;

  list[ 0 ] = '\0';
  if( realpath( path, real ) == NULL || ( processes = opendir( "/proc" ) ) == NULL )
    return 0;

  while( ( process = readdir( processes ) ) != NULL )
  {
    char folder[ 300 ], link[ 600 ], target[ PATH_MAX ], name[ 256 ] = "";
    DIR *descriptors;
    struct dirent *descriptor;
    int holds = 0;

    if( !isdigit( ( unsigned char )process->d_name[ 0 ] ) )
      continue;
    snprintf( folder, sizeof( folder ), "/proc/%s/fd", process->d_name );
    if( ( descriptors = opendir( folder ) ) == NULL )
      continue;
    while( !holds && ( descriptor = readdir( descriptors ) ) != NULL )
    {
      ssize_t length;
      snprintf( link, sizeof( link ), "%s/%s", folder, descriptor->d_name );
      length = readlink( link, target, sizeof( target ) - 1 );
      if( length > 0 )
      {
        target[ length ] = '\0';
        holds = ( strcmp( target, real ) == 0 );
      }
    }
    closedir( descriptors );

    if( holds )
    {
      FILE *comm;
      snprintf( link, sizeof( link ), "/proc/%s/comm", process->d_name );
      if( ( comm = fopen( link, "r" ) ) != NULL )
      {
        if( fgets( name, sizeof( name ), comm ) != NULL )
          name[ strcspn( name, "\n" ) ] = '\0';
        fclose( comm );
      }
      snprintf( list + strlen( list ), size - strlen( list ), "\\n - %s (%s)", name, process->d_name );
      count++;
    }
  }
  closedir( processes );
  return count;
}

static int copy_file( const char *source, const char *destination )
{
  char buffer[ 65536 ];
  size_t count;
  FILE *in, *out;
  int error = 0;

  if( ( in = fopen( source, "rb" ) ) == NULL )
    return errno;
  if( ( out = fopen( destination, "wb" ) ) == NULL )
  {
    error = errno;
    fclose( in );
    return error;
  }
  while( ( count = fread( buffer, 1, sizeof( buffer ), in ) ) > 0 )
  {
    if( fwrite( buffer, 1, count, out ) != count )
    {
      error = errno;
      break;
    }
  }
  fclose( in );
  if( fclose( out ) != 0 && error == 0 )
    error = errno;
  return error;
}

/* One call's work: the files it created, and whether a file in use asks for a restart. */
typedef struct
{
  props created;
  int rebootRequired;
} job;

static void roll_back( job *work )
{
  for( int i = 0; i < work->created.count; i++ )
    unlink( work->created.values[ i ] );
}

/* Copies source to destination, or deletes destination when source is NULL, asking the
 * handler about files in use and errors, then reports the file's ticks. Returns 0, or
 * ERROR_INSTALL_USEREXIT when the handler cancels. */
static int process_file( job *work, const char *source, const char *destination, long long ticks )
{
  char text[ 8192 ], list[ 4096 ];
  int answer;

  while( processes_using( destination, list, sizeof( list ) ) > 0 )
  {
    snprintf( text, sizeof( text ), "The following applications are using files that need to be updated by this setup. Close these applications and click Retry, or Ignore to replace the files at the next restart.%s", list );
    answer = send_message( INSTALLMESSAGE_FILESINUSE, text );
    if( answer == IDIGNORE )
    {
      work->rebootRequired = 1;
      break;
    }
    if( answer != IDRETRY )
      return ERROR_INSTALL_USEREXIT;
  }

  send_message( INSTALLMESSAGE_ACTIONDATA, destination );

  for( ;; )
  {
    int error = 0;

    if( source != NULL )
    {
      char folder[ PATH_MAX ];
      int existed = ( access( destination, F_OK ) == 0 );

      snprintf( folder, sizeof( folder ), "%s", destination );
      if( strrchr( folder, '/' ) != NULL )
      {
        *strrchr( folder, '/' ) = '\0';
        make_directories( folder );
      }
      error = copy_file( source, destination );
      if( error == 0 && !existed )
        props_add( &work->created, "File", destination );
    }
    else if( unlink( destination ) != 0 && errno != ENOENT )
      error = errno;

    if( error == 0 )
      break;

    snprintf( text, sizeof( text ), "Could not write to the file %s: %s. Verify that you have access to that directory.", destination, strerror( error ) );
    if( send_message( INSTALLMESSAGE_ERROR | MB_RETRYCANCEL | MB_ICONERROR, text ) != IDRETRY )
      return ERROR_INSTALL_USEREXIT;
  }

  snprintf( text, sizeof( text ), "1: 2 2: %lld ", ticks );
  if( send_message( INSTALLMESSAGE_PROGRESS, text ) == IDCANCEL )
    return ERROR_INSTALL_USEREXIT;

  return 0;
}

static long long file_ticks( const char *path )
{
  struct stat status;
  return ( stat( path, &status ) == 0 ? ( long long )status.st_size : 0 ) + 1;
}

/* Removes an installed product's files (except those that keep belongs to), cached package and record. */
static void forget_product( const props *record, const props *keep )
{
  char path[ PATH_MAX ];

  for( int i = 0; i < record->count; i++ )
    if( strcmp( record->names[ i ], "File" ) == 0 && ( keep == NULL || !props_has( keep, "File", record->values[ i ] ) ) )
      unlink( record->values[ i ] );

  product_path( path, sizeof( path ), props_text( record, "ProductCode" ), ".msi" );
  unlink( path );
  product_path( path, sizeof( path ), props_text( record, "ProductCode" ), ".record" );
  unlink( path );
}

unsigned int MsiEnumRelatedProducts( const char *upgradeCode, unsigned int reserved, unsigned int index, char *product )
{
  char **codes;
  int count = installed_products( &codes );
  unsigned int found = 0, result = ERROR_NO_MORE_ITEMS;

  for( int i = 0; i < count && result != ERROR_SUCCESS; i++ )
  {
    props record = { 0 };
    if( record_read( &record, codes[ i ] ) && upgradeCode != NULL && strcasecmp( props_text( &record, "UpgradeCode" ), upgradeCode ) == 0 && found++ == index )
    {
      snprintf( product, 39, "%s", props_text( &record, "ProductCode" ) );
      result = ERROR_SUCCESS;
    }
    props_free( &record );
  }

  free_products( codes, count );
  return result;
}

unsigned int MsiGetProductInfo( const char *productCode, const char *propertyName, char *propertyValue, int *propertyValueLength )
{
  props record = { 0 };
  const char *value;
  unsigned int result = ERROR_SUCCESS;
  int length;

  if( !record_read( &record, productCode ) )
    return ERROR_UNKNOWN_PRODUCT;

  if( propertyName == NULL || ( strcmp( propertyName, "VersionString" ) && strcmp( propertyName, "PackageCode" ) && strcmp( propertyName, "PackageName" ) && strcmp( propertyName, "LocalPackage" ) ) )
  {
    props_free( &record );
    return ERROR_UNKNOWN_PROPERTY;
  }

  value = props_text( &record, propertyName );
  length = ( int )strlen( value );
  if( propertyValue != NULL && propertyValueLength != NULL )
  {
    if( length >= *propertyValueLength )
    {
      result = ERROR_MORE_DATA;
      if( *propertyValueLength > 0 )
        snprintf( propertyValue, *propertyValueLength, "%s", value );
    }
    else
      strcpy( propertyValue, value );
  }
  if( propertyValueLength != NULL )
    *propertyValueLength = length;

  props_free( &record );
  return result;
}

unsigned int MsiSetInternalUI( unsigned int level, void **parentWindow )
{
  unsigned int previous = ui_level;

  if( level != 0 )
    ui_level = level;

  return previous;
}

ui_handler MsiSetExternalUI( ui_handler newHandler, unsigned int filter, void *context )
{
  ui_handler previous = handler;

  handler = newHandler;
  handler_filter = filter;
  handler_context = context;

  return previous;
}

unsigned int MsiEnableLog( unsigned int logMode, const char *logFile, unsigned int logAttributes )
{
  log_mode = logMode;
  snprintf( log_path, sizeof( log_path ), "%s", logFile ? logFile : "" );

  if( log_path[ 0 ] && !( logAttributes & 1 ) )
  {
    FILE *log = fopen( log_path, "w" );
    if( log != NULL )
      fclose( log );
  }

  return ERROR_SUCCESS;
}

unsigned int MsiInstallProduct( const char *packagePath, const char *commandLine )
{
  props package = { 0 }, command = { 0 }, record = { 0 }, targets = { 0 };
  job work = { { 0 }, 0 };
  char directory[ PATH_MAX ], path[ PATH_MAX ], **codes;
  const char *productCode, *installDir, *samplesDir, *name;
  long long totalTicks = 0;
  unsigned int result = ERROR_SUCCESS;
  int installed, reinstalling, count;

  if( packagePath == NULL || !props_read( &package, packagePath ) )
    return ERROR_INSTALL_PACKAGE_OPEN_FAILED;

  productCode = props_get( &package, "ProductCode" );
  if( productCode == NULL || *productCode == '\0' )
  {
    props_free( &package );
    return ERROR_INSTALL_PACKAGE_INVALID;
  }

  parse_command_line( &command, commandLine );
  installed = record_read( &record, productCode );
  reinstalling = ( props_text( &command, "REINSTALL" )[ 0 ] != '\0' );
  if( reinstalling != installed )
  {
    result = installed ? ERROR_PRODUCT_VERSION : ERROR_UNKNOWN_PRODUCT;
    goto done;
  }

  if( !reinstalling )
  {
    props_set( &record, "INSTALLDIR", props_text( &command, "INSTALLDIR" ) );
    props_set( &record, "SAMPLESINSTALLDIR", props_text( &command, "SAMPLESINSTALLDIR" ) );
  }
  installDir = props_text( &record, "INSTALLDIR" );
  samplesDir = props_text( &record, "SAMPLESINSTALLDIR" );

  /* The files to copy, from the package's folder (names) to their targets (values). */
  snprintf( directory, sizeof( directory ), "%s", packagePath );
  *( strrchr( directory, '/' ) ? strrchr( directory, '/' ) : directory ) = '\0';
  for( int i = 0; i < package.count; i++ )
  {
    char source[ PATH_MAX ];
    int sample = ( strcmp( package.names[ i ], "SampleFile" ) == 0 );

    if( !sample && strcmp( package.names[ i ], "File" ) != 0 )
      continue;
    snprintf( source, sizeof( source ), "%s%s%s", directory, *directory ? "/" : "", package.values[ i ] );
    snprintf( path, sizeof( path ), "%s/%s", sample ? samplesDir : installDir, package.values[ i ] );
    props_add( &targets, source, path );
    totalTicks += file_ticks( source );
  }

  send_start( "InstallFiles. Copying new files", totalTicks );
  for( int i = 0; i < targets.count && result == ERROR_SUCCESS; i++ )
    result = process_file( &work, targets.names[ i ], targets.values[ i ], file_ticks( targets.names[ i ] ) );

  if( result != ERROR_SUCCESS )
  {
    roll_back( &work );
    goto done;
  }

  name = strrchr( packagePath, '/' ) ? strrchr( packagePath, '/' ) + 1 : packagePath;
  product_path( path, sizeof( path ), productCode, ".msi" );
  props_set( &record, "ProductCode", productCode );
  props_set( &record, "UpgradeCode", props_text( &package, "UpgradeCode" ) );
  props_set( &record, "PackageCode", props_text( &package, "PackageCode" ) );
  props_set( &record, "VersionString", props_text( &package, "ProductVersion" ) );
  props_set( &record, "PackageName", name );
  props_set( &record, "LocalPackage", path );
  props_set( &record, "VS_INTEGRATION_VS2010", props_text( &command, "VS_INTEGRATION_VS2010" ) );
  props_set( &record, "DESKTOP_INTEGRATION", props_text( &command, "DESKTOP_INTEGRATION" ) );
  for( int i = 0; i < targets.count; i++ )
    if( !props_has( &record, "File", targets.values[ i ] ) )
      props_add( &record, "File", targets.values[ i ] );

  state_directory( directory, sizeof( directory ) );
  make_directories( directory );
  copy_file( packagePath, path );
  product_path( path, sizeof( path ), productCode, ".record" );
  if( !props_write( &record, path ) )
  {
    roll_back( &work );
    result = ERROR_INSTALL_FAILURE;
    goto done;
  }

  /* A major upgrade removes the related products of a lower version. */
  if( !reinstalling )
  {
    count = installed_products( &codes );
    for( int i = 0; i < count; i++ )
    {
      props related = { 0 };
      if( record_read( &related, codes[ i ] ) && strcasecmp( props_text( &related, "ProductCode" ), productCode ) != 0 &&
          strcasecmp( props_text( &related, "UpgradeCode" ), props_text( &package, "UpgradeCode" ) ) == 0 &&
          compare_versions( props_get( &related, "VersionString" ), props_get( &package, "ProductVersion" ) ) < 0 )
        forget_product( &related, &record );
      props_free( &related );
    }
    free_products( codes, count );
  }

  if( work.rebootRequired )
    result = ERROR_SUCCESS_REBOOT_REQUIRED;

done:
  props_free( &package );
  props_free( &command );
  props_free( &record );
  props_free( &targets );
  props_free( &work.created );
  return result;
}

unsigned int MsiConfigureProductEx( const char *productCode, int installLevel, int installState, const char *commandLine )
{
  props record = { 0 };
  job work = { { 0 }, 0 };
  long long totalTicks = 0;
  unsigned int result = ERROR_SUCCESS;

  if( !record_read( &record, productCode ) )
    return ERROR_UNKNOWN_PRODUCT;

  for( int i = 0; i < record.count; i++ )
    if( strcmp( record.names[ i ], "File" ) == 0 )
      totalTicks += file_ticks( record.values[ i ] );

  send_start( "RemoveFiles. Removing files", totalTicks );
  for( int i = 0; i < record.count && result == ERROR_SUCCESS; i++ )
    if( strcmp( record.names[ i ], "File" ) == 0 )
      result = process_file( &work, NULL, record.values[ i ], file_ticks( record.values[ i ] ) );

  if( result == ERROR_SUCCESS )
  {
    forget_product( &record, NULL );
    if( work.rebootRequired )
      result = ERROR_SUCCESS_REBOOT_REQUIRED;
  }

  props_free( &record );
  return result;
}
