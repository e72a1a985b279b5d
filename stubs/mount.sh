#!/bin/sh
# Stands in for the handheld's system, which mounts the app's folder at /Application and its saves at
# /Documents: binds src/ (res/, sound/) and the given saves folder there, in a mount namespace of the
# command's own, then runs the command.
# usage: stubs/mount.sh SAVES_FOLDER COMMAND [ARGS...]
set -e
app=$(cd "$(dirname "$0")/../src" && pwd)
mkdir -p "$1"
saves=$(cd "$1" && pwd)
shift
exec unshare --mount --propagation private sh -c 'mkdir -p /Application /Documents && mount --bind "$0" /Application && mount --bind "$1" /Documents && shift && exec "$@"' "$app" "$saves" "$@"
