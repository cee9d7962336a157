# Stand-in for a fresh Windows registry: the keys every Windows has that the custom actions open
# without creating them, written into Mono's registry store under a folder (sourced by
# example/start.sh). Keys are folders named in lower case, each with its name as given in .keyname
# (as the advapi32 stand-in keeps it), values in values.xml in Mono's format.

# reg_key HIVE_FOLDER 'Key\Path' [NAME=VALUE ...]: makes the key, with these string values.
reg_key()
{
    local strDir=$1 strName strValue
    local -a tabNames
    IFS='\' read -ra tabNames <<< "$2"
    shift 2
    for strName in "${tabNames[@]}"; do
        strDir="$strDir/${strName,,}"
        if [ ! -d "$strDir" ]; then
            mkdir -p "$strDir"
            printf '%s' "$strName" > "$strDir/.keyname"
        fi
    done
    [ $# -gt 0 ] || return 0
    {
        echo '<values>'
        for strValue in "$@"; do
            strValue=$(printf '%s' "$strValue" | sed 's/&/\&amp;/g; s/</\&lt;/g; s/>/\&gt;/g; s/"/\&quot;/g')
            printf '<value name="%s"\ntype="string">%s</value>\n' "${strValue%%=*}" "${strValue#*=}"
        done
        echo '</values>'
    } > "$strDir/values.xml"
}

# fresh_windows DIR: HKLM and HKCR under DIR/registry, HKCU under DIR/home.
fresh_windows()
{
    local strMachine="$1/registry" strUser="$1/home/.mono/registry/CurrentUser"
    reg_key "$strMachine/ClassesRoot" 'CLSID'
    reg_key "$strMachine/ClassesRoot" 'TypeLib'
    reg_key "$strMachine/LocalMachine" 'System\CurrentControlSet\Services'
    reg_key "$strMachine/LocalMachine" 'SYSTEM\CurrentControlSet\Control\Session Manager\Environment' \
        'PATH=%SystemRoot%\system32;%SystemRoot%;C:\Tools'
    reg_key "$strUser" 'Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts'
}
